/*
 * Plays timestamped states back a fixed time behind their arrival, so a consumer can read smooth
 * in-between values. InsertState makes the first state the interpolation origin and queues later
 * ones, and it holds playback until the queue spans the configured duration. Update then advances
 * a playback clock, steps past queued states whose time has passed, and asks the origin to
 * interpolate toward the queue head. Events attached to the head fire through InterpolationEvent
 * once playback reaches their fractional position. If arrivals run far ahead of playback, the
 * clock runs at double speed until the lag shrinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class InterpolationBuffer<T> where T : InterpolationBufferState
{
    /// <summary>
    /// Buffering start
    /// </summary>
    private double timePointer;
    #region lerping
    /// <summary>
    /// Current state of lerp.
    /// </summary>
    private T actualState;
    /// <summary>
    /// Packeges queue.
    /// </summary>
    private Queue<T> stateBuffer;
    #endregion
    #region falling behind
    /// <summary>
    /// Duration of buffer.
    /// </summary>
    private double bufferedTime;

    /// <summary>
    /// Result of the last Update; null until Update first runs, and the last received state itself
    /// once the queue has drained.
    /// </summary>
    private T lerpedState;

    //State what determine if client is falling behind
    private bool isFallingBehind = false;

    //Time to fall behind (filled in run time)
    private double fallingBehindTime = 0;

    //Time which declare fall behind.
    private double fallingBehindTreshold;
    #endregion
    
    /// <summary>
    /// Lag below which double-speed playback stops: 1.2 times the buffered time, so 120 when 100 is
    /// buffered.
    /// </summary>
    private double bufferTreshold;

    /// <summary>
    /// Evet raised when buffer is fetch.
    /// </summary>
    public event InterpolationEventHandler InterpolationEvent;

    /// <summary>
    /// If buffering is false new package are immediately processed as actual state and lerped state.
    /// </summary>
    public bool IsBuffering { get; private set; }

    /// <summary>
    /// Indicates if any states were processed.
    /// </summary>
    public bool HasState
    {
        get { return this.lerpedState != null; }
    }

    public InterpolationBuffer( double bufferedTime)
    {
        // 50 is only an initial capacity, not a limit.
        this.stateBuffer = new Queue<T>(50);
        this.bufferedTime = bufferedTime;

        //Fall behind is declared when buffer increase up to 3 times more than defined size.
        this.fallingBehindTreshold = bufferedTime * 3;
        this.bufferTreshold = bufferedTime * 1.2;
    }

    public T GetState()
    {
        return lerpedState;
    }

    private void CalculateLerpedState()
    {
        if (this.actualState != null && this.stateBuffer.Count > 0)
        {
            // Fraction of the way from the origin to the head: origin at 1000, head at 1050 and
            // clock at 1020 give 0.4.
            double lerpValue = (this.timePointer - this.actualState.Timestamp) / (this.stateBuffer.Peek().Timestamp - this.actualState.Timestamp);

            this.lerpedState = (T)this.actualState.LerpTo(this.stateBuffer.Peek(), (float)lerpValue);

            //process interpolated events
            ProcessEvents(lerpValue);
        }
    }

    private void ProcessEvents(double lerpVlaue)
    {
        // GetEvents removes the entries it returns, so each event fires at most once, even with no
        // subscribers, and it returns null for a state without an event table.
        List<KeyValuePair<int, ExitGames.Client.Photon.Hashtable>> events = this.stateBuffer.Peek().GetEvents((float)lerpVlaue);
        if (events != null)
        {
            foreach (var eventData in events)
            {
                if (InterpolationEvent != null)
                {
                    InterpolationEvent(eventData.Key, eventData.Value);
                }
            }
        }
    }

    public void InsertState(T state)
    {
        // An empty queue, whether at start or after playback drained it, puts the buffer back into
        // buffering.
        if (this.stateBuffer.Count == 0)
        {
            UnityEngine.Debug.Log("Start buffering");
            this.IsBuffering = true;
        }
        else if (this.IsBuffering)
        {
            // This is the span between the queue head and the new arrival, and buffering ends once
            // it reaches the configured duration.
            double bufferedTime = state.Timestamp - this.stateBuffer.Peek().Timestamp;
            UnityEngine.Debug.Log("BUffering: " + bufferedTime);
            if (bufferedTime >= this.bufferedTime)
            {
                UnityEngine.Debug.Log("Stop buffering");
                this.IsBuffering = false;
            }
        }
        else if (!isFallingBehind && this.actualState != null && state.Timestamp - actualState.Timestamp > fallingBehindTreshold)
        {
            UnityEngine.Debug.Log(string.Format("Falling behind {0}, buffer count {1}", state.Timestamp - actualState.Timestamp, stateBuffer.Count));
            isFallingBehind = true;
            // Excess lag over the buffered duration, which Update counts down: with 100 buffered
            // and a gap of 350 it is 250.
            fallingBehindTime = (state.Timestamp - actualState.Timestamp) - bufferedTime;
        }

        if (this.actualState != null)
        {
            this.stateBuffer.Enqueue(state);
        }
        else
        {
            // The very first state, or the first after a full drain, becomes the origin and resets
            // the clock to its timestamp instead of being queued.
            this.actualState = state;
            this.timePointer = state.Timestamp;
        }

    }

    public void Update(double deltaMiliseconds)
    {
        if (!this.IsBuffering && this.actualState != null && this.stateBuffer.Count > 0)
        {
            this.lerpedState = null;

            if (isFallingBehind)
            {
                fallingBehindTime -= deltaMiliseconds;

                // Equivalent to the excess lag falling below 0.2 of the buffered time: with 100
                // buffered and 250 excess, deltas must add up to more than 230.
                if (fallingBehindTime + bufferedTime < bufferTreshold)
                {
                    isFallingBehind = false;
                    UnityEngine.Debug.Log("Buffer catched up.");
                }
                else
                {
                    UnityEngine.Debug.Log(string.Format("Falling behind {0}.", fallingBehindTime));
                }
            }

            this.timePointer += isFallingBehind ? deltaMiliseconds*2 : deltaMiliseconds ;

            while (this.stateBuffer.Count > 0 && this.timePointer > this.stateBuffer.Peek().Timestamp)
            {
                // A lerp value of 1 flushes every event left on the head before it becomes the
                // origin.
                ProcessEvents(1);

                this.actualState = this.stateBuffer.Dequeue();

                // Passing the last queued state publishes it unchanged and clears the origin, so
                // the next insert restarts buffering from a new origin.
                if (this.stateBuffer.Count == 0 && this.timePointer > this.actualState.Timestamp)
                {
                    this.lerpedState = this.actualState;
                    this.actualState = null;
                }
            }

            CalculateLerpedState();    
        }
    }
}
