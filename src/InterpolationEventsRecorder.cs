using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// Package recorder records any registered event into time sorted dictionary.
/// Time value is floating value between 0 and 1 which identify normalized movement from previous package to currents packages time.
/// </summary>
public sealed class InterpolationEventsRecorder
{
    /// <summary>
    /// Recorded time from last logged packege.
    /// </summary>
    private float recordedTime;
    /// <summary>
    /// Logged events.
    /// </summary>
    private List<KeyValuePair<float, List<KeyValuePair<int, Hashtable>>>> events;

    /// <summary>
    /// Only valid before GetRecordedEvents clears the list.
    /// </summary>
    public bool HasEvents
    {
        get { return events.Count > 0; }
    }

    public InterpolationEventsRecorder()
    {
        this.events = new List<KeyValuePair<float, List<KeyValuePair<int, Hashtable>>>>();
    }

    /// <summary>
    /// Updates the recorders by logged time.
    /// </summary>
    /// <param name="deltaTime">Delta time between frames.</param>
    public void Update(float deltaTime)
    {
        this.recordedTime += deltaTime;
    }

    public void AddEvent(int eventId, Hashtable data)
    {
        // Events logged at the same recorded time share one bucket; a new bucket starts only when
        // time has advanced.
        if (events.Count == 0 || events[events.Count - 1].Key < recordedTime)
        {
            events.Add(new KeyValuePair<float, List<KeyValuePair<int, Hashtable>>>(recordedTime, new List<KeyValuePair<int, Hashtable>>()));
        }

        events[events.Count - 1].Value.Add(new KeyValuePair<int, Hashtable>(eventId, data));
    }

    public Hashtable GetRecordedEvents()
    {
        Hashtable tempEvents = new Hashtable();

        foreach (var item in events)
        {
            // Normalises each bucket's time to 0..1 over the interval since the last fetch, e.g.
            // 30 of 60 ms gives 0.5. With zero recorded time the events are at the interval's start.
            float timeKey = this.recordedTime > 0 ? item.Key / this.recordedTime : 0;

            Hashtable eventsData = new Hashtable();

            for (int i = 0; i < item.Value.Count; i++)
            {
                Hashtable eventData = new Hashtable();

                // Key 0 holds the event id and key 1 its data; GetEvents in
                // InterpolationBufferState reads this same layout.
                eventData.Add(0, item.Value[i].Key);
                eventData.Add(1, item.Value[i].Value);

                eventsData.Add(i, eventData);
            }

            tempEvents.Add(timeKey, eventsData);
        }

        // The clock resets on every fetch, even when nothing was recorded, so each packet covers
        // only the time since the previous one.
        this.recordedTime = 0;

        if (HasEvents)
        {
            events.Clear();

            return tempEvents;
        }

        // Callers get null, not an empty table, when no events were logged.
        return null;
    }
}
