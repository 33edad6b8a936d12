/*
 * Runs a software start countdown on a background thread. About every 10 ms the worker calls Tick
 * with the current time, turns the returned state into a device text line, and sends it only when
 * it differs from the last line sent; it then shows a coded variant of that line on the UI thread.
 * UpdateCountdownTarget, ResetCountdown and ResetCountdownStopped set or clear the target time
 * that Tick reads. Tick carries the previous state forward, so horn and relay flags stay on across
 * ticks until their own timers clear them. The worker thread is created only when the settings are
 * enabled.
 */
using System;
using System.Threading;
using evdaro.Competition;
using QuariRex;
using QuariRex.Communication;
using System.Windows;
using System.Windows.Threading;
using evdaro.Communication;

class CountdownController
{
    #region fields
    private TimingDeviceCommands Communicator;
    private SoftwareCountdownSettings Setting;
    private Thread WorkerThread;
    /// <summary>
    /// Bib put into each state. Automatic restart replaces it with _SettingBib, which SetBaseCount
    /// sets.
    /// </summary>
    private int _Bib;
    private int _SettingBib;
    /// <summary>
    /// Whole-second moment the countdown reaches zero. Null means no countdown is running, and Tick
    /// then reports a null countdown.
    /// </summary>
    private Time _CountdownToZero;
    /// <summary>
    /// Period of the last target. Automatic restart adds it to the old target again.
    /// </summary>
    private int _Seconds;
    /// <summary>
    /// Moment the horn was last switched on. Tick switches the horn off once the matching duration
    /// has passed, then sets this back to null.
    /// </summary>
    private Time _CountdownStart;
    /// <summary>
    /// Moment the relay was switched on, timed against RelaisDuration in the same way as the horn.
    /// </summary>
    private Time _ImpulseStart;
    /// <summary>
    /// State produced by the previous tick. Tick copies it, changes the copy, and stores the copy
    /// back.
    /// </summary>
    private CountdownState WorkingStarting = new CountdownState();
    #endregion fields

    #region constructors
    public CountdownController(SoftwareCountdownSettings Setting, TimingDeviceCommands Communicator)
    {
        this.Communicator = Communicator;
        this.Setting = Setting;
        // When disabled, no thread is created. WorkerThread then stays null, so StopWorker does
        // nothing.
        if (Setting.Enabled)
        {
            Communicator.PortConnectionStateChanged += ComPort_ConnectionStateChanged;
            WorkerThread = new Thread(DoWork);
            // A background thread does not keep the process alive once all foreground threads have
            // ended.
            WorkerThread.IsBackground = true;
            WorkerThread.Priority = ThreadPriority.AboveNormal;
            WorkerThread.Start();
        }
    }
    #endregion constructors

    private void ComPort_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs args)
    {
        GeneralUserControl.ShowError(Communicator, false);
    }
    #region member functions
    /// <summary>
    /// The target is the current time plus Seconds, rounded to whole seconds. For example,
    /// 12:00:00.6 plus 30 gives 12:00:30.6, which rounds to 12:00:31.
    /// </summary>
    internal void UpdateCountdownTarget(int Seconds, int Bib)
    {
        _Bib = Bib;
        _Seconds = Seconds;
        Time Target = Time.FromDateTime(DateTime.Now).AddSeconds(Seconds);
        Target.Round(RoundingMode.Round, Precision.Seconds);
        _CountdownToZero = Target;
        // Takes effect on the next tick, because Tick starts from a copy of this state.
        WorkingStarting.Horn = THorn.Off;
        WorkingStarting.Signal = PStartState.StartRunning;
    }

    internal void StopWorker()
    {
        // The field is read once into a local, so the null check and the Abort call act on the
        // same thread object.
        Thread WTail = WorkerThread;
        if (WTail != null)
        {
            // The abort surfaces in DoWork as ThreadAbortException, which sends one final line
            // before the loop ends.
            WTail.Abort();
        }
    }

    internal void ResetCountdown()
    {
        _CountdownToZero = null;
        _Bib = 0;
        WorkingStarting.Signal = PStartState.StartRunning;
    }
    /// <summary>
    /// Same as ResetCountdown, except that the signal becomes Idle instead of StartRunning.
    /// </summary>
    internal void ResetCountdownStopped()
    {
        _CountdownToZero = null;
        _Bib = 0;
        WorkingStarting.Signal = PStartState.Idle;
    }
    #endregion member functions
    #region private member functions
    #endregion private member functions
    #region thread functions
    private void DoWork()
    {
        // Starts empty, so the first line built is always sent.
        string lastSentMessage = "";
        while (true)
        {
            try
            {
                Time Now = Time.FromDateTime(DateTime.Now);
                CountdownState StartState = Tick(Now);
                string TMessage = Communicator.BuildTimeText(Now, StartState.Countdown, StartState.Signal, StartState.Horn, StartState.Bib, StartState.Relais);
                // The time of day is truncated to seconds, so an unchanged state produces a new
                // line about once per second.
                if (!TMessage.Equals(lastSentMessage))
                {
                    Communicator.Send(TMessage);
                    lastSentMessage = TMessage;
                    TMessage = Communicator.BuildTimeTextWithCode(Now, StartState.Countdown, StartState.Signal, StartState.Horn, StartState.Bib, StartState.Relais);
                    // Invoke blocks the worker until the UI thread has shown the text.
                    App.Current.Dispatcher.Invoke(new Action(delegate()
                    {
                        GeneralUserControl UC = GeneralUserControl.UC as GeneralUserControl;
                        if (UC != null)
                        {
                            UC.ShowError(TMessage);
                        }
                    }));
                }
                Thread.Sleep(10);
            }
            catch (ThreadAbortException)
            {
                Communicator.Send(ResourceStrings.GetCachedString(16780));
                return;
            }
            catch (Exception)
            {
                // Any other error pauses the loop for 100 ms and then retries, so the loop ends
                // only through the abort.
                Thread.Sleep(100);
                continue;
            }
        }
    }

    /// <summary>
    /// One tick at the given time: derives the new state from the previous one and keeps it.
    /// </summary>
    internal CountdownState Tick(Time Now)
    {
        CountdownState StartState = new CountdownState(WorkingStarting);
        StartState.Bib = _Bib;
        if (_CountdownToZero != null)
        {
            // Example with target 12:00:31: at 12:00:26.4 the difference is 4.6 s, plus one is
            // 5.6, which becomes 5 below. At 12:00:30.4 the result is 1, and at exactly 12:00:31
            // it stays 0.
            StartState.Countdown = _CountdownToZero - Now;
            if (StartState.Countdown.Value > 0)
            {
                StartState.Countdown = StartState.Countdown.AddSeconds(1);
            }
            else if (StartState.Countdown.Value < 0)
            {
                // A negative difference after zero is clamped, so the display holds at zero.
                StartState.Countdown = Time.Zero;
            }
        }
        else
        {
            StartState.Countdown = null;
        }
        // Whole seconds, truncated. A null countdown counts as 0.
        int Countdown = (int)((StartState.Countdown == null) ? decimal.Zero : StartState.Countdown.TotalSeconds);
        int StartCountdown = (int)(WorkingStarting?.Countdown?.TotalSeconds ?? decimal.Zero);
        // Compares with the previous tick, so the actions below fire once per displayed second and
        // never at zero. With the defaults, the horn sounds at 10, 3, 2 and 1, and the relay
        // switches at 5.
        if (Countdown != StartCountdown && Countdown > 0)
        {
            if (Countdown <= Setting.StartCadenceBeforeStartSeconds)
            {
                _CountdownStart = Now;
                StartState.Horn = THorn.OutputCond;
                StartState.Signal = PStartState.HornStartCond;
            }
            if (Countdown == 10)
            {
                _CountdownStart = Now;
                StartState.Horn = THorn.OutputCond;
            }
            if (Countdown == Setting.ImpulseOutBeforeStartSeconds)
            {
                _ImpulseStart = Now;
                StartState.Relais = true;
            }
        }
        // Fires only on the tick where the countdown passes from above zero to zero or below. That
        // tick gives the start horn, the start signal and the relay together.
        if (WorkingStarting.Countdown != null && (StartState.Countdown != null) && (WorkingStarting.Countdown.Value > 0) && (StartState.Countdown.Value <= 0))
        {
            _ImpulseStart = Now;
            StartState.Relais = true;
            _CountdownStart = Now;
            StartState.Horn = THorn.Output;
            StartState.Signal = PStartState.HornStart;
        }
        if (_CountdownToZero != null)
        {
            // With the default DelayAfterStart of 3 s, this applies once the target is more than 3
            // s in the past.
            if ((Now - _CountdownToZero) > Setting.DelayAfterStart)
            {
                if (Setting.StartNewCountdownAutomatically)
                {
                    _Bib = _SettingBib;
                    // Adding to the old target rather than to the current time keeps the restarts
                    // on a fixed cadence.
                    _CountdownToZero = _CountdownToZero.AddSeconds(_Seconds);
                }
                // Without automatic restart the target stays in the past, so this is set again on
                // every later tick.
                StartState.Signal = PStartState.StartRunning;
            }
        }
        if (_CountdownStart != null)
        {
            // The short pre-start duration applies while the countdown is above zero. The longer
            // start duration applies at zero.
            if ((Now - _CountdownStart) > ((Countdown > 0) ? Setting.HornDurationPreStart : Setting.HornDurationStart))
            {
                StartState.Horn = THorn.Off;
                _CountdownStart = null;
            }
        }
        if (_ImpulseStart != null)
        {
            if ((Now - _ImpulseStart) > Setting.RelaisDuration)
            {
                StartState.Relais = false;
                _ImpulseStart = null;
            }
        }

        WorkingStarting = StartState;
        return StartState;
    }
    #endregion thread functions

    /// <summary>
    /// Sets the bib that automatic restart puts in place.
    /// </summary>
    internal void SetBaseCount(int Cadence)
    {
        _SettingBib = Cadence;
    }
}
