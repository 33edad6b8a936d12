using evdaro.Assorted;
using evdaro.Competition;
using System;

namespace evdaro.Communication.Timing
{
  /// <summary>
  /// The raisers the device parsers call beyond those in TimingEvents.cs. Where a message means the
  /// same as an existing event it raises that one; the others get an event of their own.
  /// </summary>
  public partial class TimingEvents
  {
    public event BibTimeEventHandler BibLeftBeforeFinish;
    public event BibTimeEventHandler BibAtFinish;
    public event BibTimeEventHandler RunFinished;
    public event BibTimeEventHandler LapBibLeftBeforeFinish;
    public event BibTimeEventHandler BibTimingTagged;
    public event BibTimeEventHandler BibChanged;
    public event BibTimeEventHandler AddDelBibTagged;
    public event BibTimeEventHandler TagDeleted;
    public event BibTimeEventHandler BibTimeReceived;
    public event BibTimeEventHandler BibFinishedTimeout;
    public event BibTimeEventHandler BibTransited;
    public event BibTimeEventHandler BibStarted;
    public event BibTimeEventHandler CourseFinishedTime;
    public event BibTimeEventHandler ChangingPass;
    public event BibTimeEventHandler StartChanged;
    public event BibTimeEventHandler SpeakerTime;
    /// <summary>A finish of one lap: the rank argument carries the lap.</summary>
    public event BibRankTimeEventHandler BibLapFinished;
    public event EventHandler<IrmStatusEventArgs> IrmStatusReceived;

    // Stage lines select the bib for the start or the finish.
    internal void OnStageChanged(int bib, StageTypes stageType) => OnBibStaged(bib, stageType);
    internal void OnBibFinished(int bib, StageTypes stageType) => OnBibStaged(bib, stageType);
    internal void OnBibFinished(int bib, Courses course, StageTypes stageType) => OnBibCourseSelected(bib, course, stageType);
    internal void OnCourseFinished(int bib, Courses course, StageTypes stageType) => OnBibCourseSelected(bib, course, stageType);
    internal void OnBibFinished(int lap, int bib, Time time) => Raise(BibLapFinished, bib, lap, time);
    internal void OnSecondsOrPoints(SecondsOrPointsEventArgs e) => OnSecondsOrPointsReceived(e);
    internal void SpeedReceived(SpeedEventArgs e) => OnSpeed(e);
    internal void OnSpeedPoint(SpeedEventArgs e) => OnSpeed(e);
    internal void OnIrmStatus(IrmStatusEventArgs e) => Events.OnEvent(IrmStatusReceived, sender, e, SynchronizationObject);

    internal void OnBibLeftBeforeFinish(int bib, Time time) => Raise(BibLeftBeforeFinish, bib, time);
    internal void OnBibAtFinish(int bib, Time time) => Raise(BibAtFinish, bib, time);
    internal void OnRunFinish(int bib, Time time) => Raise(RunFinished, bib, time);
    internal void OnLapBibLeftBeforeFinish(int bib, Time time) => Raise(LapBibLeftBeforeFinish, bib, time);
    internal void OnBibTimingTagged(int bib, Time time) => Raise(BibTimingTagged, bib, time);
    internal void OnBibChange(int bib, Time time) => Raise(BibChanged, bib, time);
    internal void OnAddDelBibTagged(int bib, Time time) => Raise(AddDelBibTagged, bib, time);
    internal void OnTagDelete(int bib, Time time) => Raise(TagDeleted, bib, time);
    internal void OnBibTimeReceived(int bib, Time time) => Raise(BibTimeReceived, bib, time);
    internal void OnBibFinishedTimeout(int bib, Time time) => Raise(BibFinishedTimeout, bib, time);
    internal void BibTransiting(int bib, Time time) => Raise(BibTransited, bib, time);
    internal void OnBibStarted(int bib, Time time) => Raise(BibStarted, bib, time);
    internal void OnCourseFinished(int bib, Time time) => Raise(CourseFinishedTime, bib, time);
    internal void OnChangingPass(int bib, Time time) => Raise(ChangingPass, bib, time);
    internal void OnStartChanged(int bib, Time time) => Raise(StartChanged, bib, time);
    internal void OnSpeakerTime(int bib, Time time) => Raise(SpeakerTime, bib, time);

    /// <summary>
    /// Raises eh with the stored sender, through SynchronizationObject when it needs invoking.
    /// </summary>
    private void Raise(Delegate eh, params object[] args)
    {
      if (eh is null) return;
      object[] all = new object[args.Length + 1];
      all[0] = sender;
      args.CopyTo(all, 1);
      if (SynchronizationObject != null && SynchronizationObject.InvokeRequired)
        SynchronizationObject.Invoke(eh, all);
      else
        eh.DynamicInvoke(all);
    }
  }
}
