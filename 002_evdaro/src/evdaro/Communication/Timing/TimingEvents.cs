/*
 * Raises timing events toward subscribers, such as staged bibs, course selection, finish, total,
 * memory and sequential times, channel impulses, passings, speed, ranks and heartbeats, optionally
 * moving them onto the thread that owns SynchronizationObject. Most raisers copy the delegate and
 * return when nobody has subscribed. They then either call ISynchronizeInvoke.Invoke when
 * InvokeRequired is true, or run the handlers directly on the caller's thread; several pass this
 * work to Events.OnEvent instead. The channel and passing raisers also consume the one-shot
 * SyncOnNextImpulse flag to set SystemTime from the incoming time. ParseBib is a standalone helper
 * that splits a bib string into a leading prefix and its first number.
 */
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Communication.Timing.Alge;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace evdaro.Communication.Timing
{
  public partial class TimingEvents
	{
    /// <summary>
    /// This member is used in conjunction with the OptiTimingProvider. If set to true, then the next channelpulse
    /// that is injected, will set the SystemClock's time. (It is automatically set to false, after the next injection)
    /// </summary>
    public bool SyncOnNextImpulse = false;

    /// <summary>
    /// Used for synchronization on the main thread (via Invoke).
    /// </summary>
    public ISynchronizeInvoke SynchronizationObject;

    /// <summary>
    /// For internal/private use
    /// </summary>
    public object sender;
    
  	/// <summary>
  	/// Both arguments are stored as given; with a null synchronizationObject the hand-written
  	/// raisers call handlers on whatever thread raises the event.
  	/// </summary>
  	public TimingEvents(ISynchronizeInvoke synchronizationObject, object sender) 
  	{
      this.SynchronizationObject = synchronizationObject;
      this.sender = sender;
  	}
  	
    public event BibStagedEventHandler BibStaged;
    internal void OnBibStaged(int bib, StageTypes stageTypeAndIndex)
    {
    	// Copying the delegate first means a handler removed between the null check and the call
    	// still leaves a non-null delegate to invoke.
    	var eh = BibStaged;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	// Invoke is synchronous, so the raising thread blocks until the handlers have run on
        	// the synchronization thread. The stored sender field, not this instance, is passed as
        	// the event source.
        	SynchronizationObject.Invoke(eh, new object[] { sender, bib, stageTypeAndIndex });
        	return;
        }
      // Reached when no synchronization object is set or when the caller already runs on its
      // thread.
      eh(sender, bib, stageTypeAndIndex);
    }

    public event BibCourseEventHandler BibCourseSelected;
    internal void OnBibCourseSelected(int bib, Courses courses, StageTypes stageTypeAndIndex)
    {
    	var eh = BibCourseSelected;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, bib, courses, stageTypeAndIndex });
        	return;
        }
      eh(sender, bib, courses, stageTypeAndIndex);
    }


    public event BibTimeEventHandler BibTimeFinished;
    public void OnBibFinished(int bib, Time time)
    {
    	var eh = BibTimeFinished;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, bib, time });
        	return;
        }
      eh(sender, bib, time);
    }
    public event BibTimeEventHandler BibTotaltimeFinished;
    internal void OnBibTotaltimeFinished(int bib, Time time)
    {
    	var eh = BibTotaltimeFinished;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, bib, time });
        	return;
        }
      eh(sender, bib, time);
    }

    public event BibTimeEventHandler BibTimeFinishedFirst;
    internal void OnBibTimeFinishedFirst(int bib, Time time)
    {
      var eh = BibTimeFinishedFirst;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, bib, time });
        	return;
        }
      eh(sender, bib, time);
    }

    public event BibTimeEventHandler BibMemorytime;
    internal void OnBibMemorytime(int bib, Time time)
    {
      var eh = BibMemorytime;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, bib, time });
        	return;
        }
      eh(sender, bib, time);
    }

    public event BibTimeCourseEventHandler BibCourseFinished;

    public event CourseTimeEventHandler CourseTimeFinished;
    
    public event BibTimeEventHandler Classement;
    internal void OnClassement(int bib, Time time)
    {
    	var eh = Classement;
    	if (eh is null) return;
    	
    	if (SynchronizationObject != null)
    		if (SynchronizationObject.InvokeRequired)
    	{
    			SynchronizationObject.Invoke(eh, new object[] {sender, bib, time});
    			return;
    		}
    		// Despite the indentation, this call runs only when no marshalling happened, as in the
    		// other raisers.
    		eh(sender, bib, time);
    }

    public event EventHandler<ChannelEventArgs> Channel;
    public void OnChannel(ChannelEventArgs e)
    {
      // When timerevent is actived via optitiming provider the systemclock should be synchronized
      if (SyncOnNextImpulse)
      {
        // The flag is cleared before the clock is set, so only this one impulse synchronizes. This
        // happens even with no Channel subscriber, because it comes before the null check.
        SyncOnNextImpulse = false;
        SystemTime.Set(e.Time);
      }
      var eh = Channel;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, e });
        	return;
        }
      eh(sender, e);
    }

    public event EventHandler<PassingEventArgs> Passing;
    internal void OnPassing(PassingEventArgs e)
    {
      // When passing comes from AlgeScreens the systemclock should be synchronized (first passing typically after stop)
      if (SyncOnNextImpulse)
      {
        // This is the same one-shot consumption as in OnChannel, so whichever of a channel impulse
        // or a passing arrives first takes the synchronization and the other does not.
        SyncOnNextImpulse = false;
        SystemTime.Set(e.Time);
      }
      var eh = Passing;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, e });
        	return;
        }
        eh(sender, e);
    }

    public event EventHandler<SpeedEventArgs> Speed;
    /// <summary>
    /// Unlike the hand-written raisers, this passes this instance as the sender rather than the
    /// sender field.
    /// </summary>
    internal void OnSpeed(SpeedEventArgs e)
        => Events.OnEvent(Speed, this, e, SynchronizationObject);

    public event BibRankTimeEventHandler BibRankTime;
    internal void OnBibRankTime(int bib, int rank, Time time)
    {
    	var eh = BibRankTime;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	SynchronizationObject.Invoke(eh, new object[] { sender, bib, rank, time });
        	return;
        }
      eh(sender, bib, rank, time);
    }

    public event EventHandler<SecondsOrPointsEventArgs> SecondsOrPointsReceived;
    internal void OnSecondsOrPointsReceived(SecondsOrPointsEventArgs e) 
        => Events.OnEvent(SecondsOrPointsReceived, this, e, SynchronizationObject);


    /// <summary>
    /// Matches the first run of one or more digits; the single static instance is shared by all
    /// calls.
    /// </summary>
    static Regex rxBib = new Regex(@"\d+");
    public static void ParseBib(string bib, out int bibInteger, out string bibPrefix)
    {
      // Example: "AB123C" matches at index 2 with length 3, giving bibInteger 123 and bibPrefix
      // "AB", and the trailing "C" is dropped. "42" gives 42 and an empty prefix.
      var match = rxBib.Match(bib);
      if (match.Success)
      {
        // A digit run too large for an int, such as eleven nines, makes int.Parse throw an
        // OverflowException.
        bibInteger = int.Parse(bib.Substring(match.Index, match.Length));
        if (match.Index > 0)
          bibPrefix = bib.Substring(0, match.Index);
        else
          bibPrefix = "";
      }
      else
      {
        // A string without digits, such as "XYZ", yields 0 and the whole string as the prefix, so
        // the integer alone cannot tell it apart from a bib of 0.
        bibInteger = 0;
        bibPrefix = bib;
      }
    }


    public event BibTimeEventHandler BibSequentialTime;
    internal void OnBibSequentialTime(int bib, Time time)
    {
      var eh = BibSequentialTime;
      if (eh is null) return;

      if (SynchronizationObject != null)
      	if (SynchronizationObject.InvokeRequired)
        {
        	// Here this instance, not the sender field, is the event source, both when marshalled
        	// and when called directly.
        	SynchronizationObject.Invoke(eh, new object[] { this, bib, time });
        	return;
        }
      eh(this, bib, time);
    }

    public event EventHandler<ChannelStatesEventArgs> ChannelStatesReceived;
    public void OnChannelStatesReceived(ChannelStatesEventArgs e) 
        => Events.OnEvent(ChannelStatesReceived, this, e, SynchronizationObject);

    public event EventHandler<TrainingRefEventArgs> TrainingRefReceived;
    internal void OnTrainingRefReceived(TrainingRefEventArgs e) 
        => Events.OnEvent(TrainingRefReceived, this, e, SynchronizationObject);

    public event EventHandler<HeartbeatEventArgs> Heartbeat;
    internal void OnHeartbeat(Time time)
    {
      EventHandler<HeartbeatEventArgs> eh = Heartbeat;
      if (eh is null) return;
      // The argument object is built once and shared by the marshalled and the direct call, and
      // both report this instance as the sender.
      HeartbeatEventArgs args = new HeartbeatEventArgs { Heartbeat = time };
      if (SynchronizationObject != null)
        if (SynchronizationObject.InvokeRequired)
        {
          SynchronizationObject.Invoke(eh, new object[] { this, args });
          return;
        }
      eh(this, args);
    }
  }
}
