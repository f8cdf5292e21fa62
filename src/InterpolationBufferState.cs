using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;

/// <summary>
/// Any data which are to be processed by buffer must be derived from this class.
/// </summary>
public abstract class InterpolationBufferState
{
	private Hashtable interpolatedEvents;
	
    /// <summary>
    /// Time stamp when was state sent from the source.
    /// </summary>
    public double Timestamp { get; set; }

	public Hashtable InterpolatedEvents 
	{
		get { return interpolatedEvents; } 
		set { interpolatedEvents = value; } 
	}
	
	/// <summary>
	/// Gets the events.
	/// </summary>
	/// <returns>The events.</returns>
	/// <param name="lerpValue">Lerp value.</param>
	public List<KeyValuePair<int, Hashtable>> GetEvents(float lerpValue) 
	{
		if (interpolatedEvents != null) 
		{
			List<KeyValuePair<int, Hashtable>> tempEvents = new List<KeyValuePair<int, Hashtable>> ();

			// Keys are copied to a list first because matching entries are removed from the table
			// while iterating.
			List<object> keys = interpolatedEvents.Keys.ToList ();

			foreach (object keyObj in keys) 
			{
                // Keys must be boxed floats, as written by InterpolationEventsRecorder; any other
                // key type throws here.
                float key = (float)keyObj;

				if (key <= lerpValue) 
				{
					Hashtable events = (Hashtable)interpolatedEvents [keyObj];

					foreach (System.Collections.DictionaryEntry item in events) 
					{
						Hashtable eventData = (Hashtable)(item.Value);

						tempEvents.Add (new KeyValuePair<int, Hashtable> ((int)eventData [0], (Hashtable)eventData [1]));
					}
						
					// Removed once returned, so each event fires only once even though this is
					// called every frame.
					interpolatedEvents.Remove(keyObj);
				}
			}

			return tempEvents;
		}

		return null;
	}
	
    /// <summary>
    /// Returns deep copy of the state linearly interpolated to another state.
    /// </summary>
    /// <param name="toState">State to be interpolexd in.</param>
    /// <param name="lerpValue">Interpolation value between the states.</param>
    /// <returns>Lerped state.</returns>
    public abstract InterpolationBufferState LerpTo(InterpolationBufferState toState, float lerpValue);
}
