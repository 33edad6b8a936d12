/*
 * Routes timing events and heat data from the timing application to many exchange endpoints: file
 * imports and exports, serial or socket outputs, a display board, a videowall screens client, an
 * info system and an HTTP exchange. The constructor creates each endpoint once and passes it this
 * instance, and those endpoints live as long as the exchange does. SetFinishFocusHeat must be
 * called first, because ProcessHeatStart, ProcessHeatIntermediate, ProcessHeatFinish and
 * ProcessHeatWind return early without a focus heat and ignore events for any other heat id. The
 * focus state lives in HeatRuntimeMode, HeatFinish, HeatWind and the focus heat, which these
 * methods update in place. Every log message goes through RaiseLogEvent, which drops it unless
 * logging is enabled in the settings.
 */
using System;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Windows;
using System.Globalization;
using evdaro.Competition;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Each instance is bound to one AdditionalTiming and to that object's OptiExchange settings.
    /// Every endpoint created in the constructor receives this instance.
    /// </summary>
    public class OptiExchange
    {
        #region Private Variables
        /// <summary>
        /// The owning timing object. It supplies Settings at construction and prepares the settings
        /// window in ShowSettings.
        /// </summary>
        internal AdditionalTiming AdditionalTiming;

        /// <summary>
        /// This is the same object as AdditionalTiming.Settings.OptiExchange. The portSettings
        /// overload of ProcessHeatChanged compares its argument by reference against sub-objects of
        /// it, so callers must pass those exact instances.
        /// </summary>
        internal OptiExchangeSettings Settings { get; set; }

        internal AthleticaFileExport AthleticaFileExport { get; set; }

        internal LegacyRaceFilesImport LegacyRaceFilesImport { get; set; }

        internal LegacyColumnsOutput LegacyColumnsOutput { get; set; }

        internal LegacyExcelTextFileExport LegacyExcelTextFileExport { get; set; }

        internal AlgeOutput AlgeOutput { get; set; }

        internal AlgeVersatileExchangeOutput AlgeVersatileExchangeOutput { get; set; }

        internal AlgeDisplayOutput AlgeDisplayOutput { get; set; }

        internal FinishLynxImport FinishLynxImport { get; set; }

        internal FinishLynxExport FinishLynxExport { get; set; }

        internal OptiXmlImport OptiXmlImport { get; set; }

        internal OptiXmlExport OptiXmlExport { get; set; }

        internal ScreensClient ScreensClient { get; set; }

        internal OptiXmlSockets OptiXmlSockets { get; set; }

        internal HttpExchange HttpExchange { get; set; }

        internal NSWHarnessScoreboardOutput NSWHarnessScoreboardOutput { get; set; }

        internal NSWHarnessStartlistcoreboardOutput NSWHarnessStartlistScoreboard { get; set; }

        internal Infosystem Infosystem { get; set; }

        /// <summary>
        /// The heat whose finish column is in focus. SetFinishFocusHeat assigns it. The Process*
        /// timing methods match incoming HeatIds against its Id and write Starttime, Wind and
        /// WindUnit directly into this object.
        /// </summary>
        internal OptiHeat OptiHeatInFocus;

        /// <summary>
        /// Never null. It starts empty, and SetStartFocusHeats substitutes an empty list when given
        /// null.
        /// </summary>
        private List<OptiHeat> StartFocusHeats = new List<OptiHeat>();

        /// <summary>
        /// Never null. It starts empty, and SetRecodingFocusHeats substitutes an empty list when
        /// given null.
        /// </summary>
        private List<OptiHeat> RecordingFocusHeats = new List<OptiHeat>();
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="OptiExchange"/> class.
        /// </summary>
        /// <param name="additionalTiming">The additional timing.</param>
        public OptiExchange(AdditionalTiming additionalTiming)
        {
            AdditionalTiming = additionalTiming;
            // Settings is assigned before any endpoint is constructed. An endpoint constructor
            // that reads settings through this instance therefore finds them already set.
            Settings = additionalTiming.Settings.OptiExchange;

            // Each endpoint receives this instance. The endpoints are created once here and
            // replaced nowhere in this class.
            AthleticaFileExport = new AthleticaFileExport(this);
            LegacyRaceFilesImport = new LegacyRaceFilesImport(this);
            LegacyColumnsOutput = new LegacyColumnsOutput(this);
            LegacyExcelTextFileExport = new LegacyExcelTextFileExport(this);
            AlgeOutput = new AlgeOutput(this);
            AlgeVersatileExchangeOutput = new AlgeVersatileExchangeOutput(this);
            AlgeDisplayOutput = new AlgeDisplayOutput(this);
            FinishLynxImport = new FinishLynxImport(this);
            FinishLynxExport = new FinishLynxExport(this);
            OptiXmlImport = new OptiXmlImport(this);
            OptiXmlExport = new OptiXmlExport(this);
            NSWHarnessScoreboardOutput = new NSWHarnessScoreboardOutput(this);
            NSWHarnessStartlistScoreboard = new NSWHarnessStartlistcoreboardOutput(this);

            // The screens client, info system, XML sockets and HTTP exchange are created after the
            // file and port endpoints.
            ScreensClient = new ScreensClient(this);
            Infosystem = new Infosystem(this);
            OptiXmlSockets = new OptiXmlSockets(this);
            HttpExchange = new HttpExchange(this);
        }
        #endregion
        /// <summary>
        /// Reconnects only the connection-based outputs: the legacy columns, the three Alge
        /// outputs, both NSW harness scoreboards, the info system and the XML sockets. File imports
        /// and exports, ScreensClient and HttpExchange are not touched. The calls run in sequence,
        /// so an exception in one skips the rest.
        /// </summary>
        public void Reconnect()
        {
            LegacyColumnsOutput.Reconnect();
            AlgeOutput.Reconnect();
            AlgeVersatileExchangeOutput.Reconnect();
            AlgeDisplayOutput.Reconnect();
            NSWHarnessScoreboardOutput.Reconnect();
            NSWHarnessStartlistScoreboard.Reconnect();
            Infosystem.Reconnect();
            OptiXmlSockets.Reconnect();
        }

        #region ShowSettings
        /// <summary>
        /// Shows the settings form
        /// </summary>
        public void ShowSettings()
        {
            // The window gets this instance and is initialised by the owner before ShowDialog.
            // ShowDialog blocks the caller until the window closes.
            ExchangeSettingsWindow window = new ExchangeSettingsWindow(this);
            AdditionalTiming.InitWindow(window);
            window.ShowDialog();
        }
        #endregion

        #region 'Videowall Routines'
        /// <summary>
        /// Occurs when reactiontimes received.
        /// </summary>
        public event EventHandler<HeatReactionTimeEventArgs> HeatReactiontimesReceived;

        /// <summary>
        /// Called when reactiontimes received.
        /// </summary>
        /// <param name="e">The <see cref="HeatReactionTimeEventArgs"/> instance containing the event data.</param>
        public void OnReactiontimesReceived(HeatReactionTimeEventArgs e)
        {
            // Handlers run synchronously on the caller's thread with this instance as sender.
            // Nothing happens when no handler is attached.
            if (HeatReactiontimesReceived != null)
                HeatReactiontimesReceived(this, e);
        }
        /// <summary>
        /// Always shows the result list on the screens client and sends the heat to the info
        /// system. No settings flag is checked, unlike the UserChanged path of ProcessHeatChanged.
        /// </summary>
        public void ProcessVideowallHeat(OptiHeat heat)
        {
            ScreensClient.ShowResultlist(heat);
            this.Infosystem.send_heat(heat);
        }
        /// <summary>
        /// Kept apart from OptiHeatInFocus. It remembers the last heat given to
        /// ProcessVideowallLive so that SetDisplayboardMode can hand it to the screens client. It
        /// is null until ProcessVideowallLive runs.
        /// </summary>
        private OptiHeat OptiHeatInFocusForVideowall = null;
        public void ProcessVideowallLive(OptiHeat heat)
        {
            this.OptiHeatInFocusForVideowall = heat;
            // DisplayOutputMode holds whatever SetDisplayboardMode last stored. Until that is
            // called it holds the enum's default value.
            switch (this.DisplayOutputMode)
            {
                case DisplayOutputModes.HeatIsOnTrack:
                    // The leader is the first competitor in list order whose Rank is 1. If two
                    // competitors share rank 1, the earlier one is used; if no competitor has rank
                    // 1, null is passed.
                    this.ScreensClient.ShowLiveLayout(heat, heat.Competitors.Where(e => e.Rank == 1).FirstOrDefault());
                    break;
                default:
                    this.ScreensClient.ShowClock();
                    break;
            }
        }
        public void ShowVideowallSponsors()
        {
            this.ScreensClient.ShowSponsors();
        }
        public void ShowVideowallClock()
        {
            this.ScreensClient.ShowClock();
        }
        #endregion
        #region ProcessHeatChanged
        /// <summary>
        /// Processes the given heat and competitor and sends the data to all defined endpoints. Additional information are set in the parameter <paramref name="reason"/>
        /// </summary>
        /// <param name="heat">The heat to send.</param>
        /// <param name="competitor">The competitor to send.</param>
        /// <param name="reason">The reason for the extra information.</param>
        public void ProcessHeatChanged(OptiHeat heat, OptiCompetitorResults competitor, ChangeReasons reason)
        {
            // Null heat or competitor is logged as NULL rather than dereferenced. The whole
            // message is dropped when logging is disabled.
            this.RaiseLogEvent(LogLevels.Information, "ProcessHeatChanged: HeatId = " + (heat == null ? "NULL" : heat.Id.ToString()) + ", Reason = " + reason.ToString() + ", Competitor = " + (competitor == null ? "NULL" : competitor.ToString()));
            // Each reason selects its own set of endpoints. Only some of them are gated by
            // per-endpoint settings flags, so the same endpoint can be reached unconditionally
            // under one reason and conditionally under another.
            switch (reason)
            {
                // UserChanged has the widest fan-out. Results go to every result-capable output
                // and export. Only the screens result list depends on ShowResultlistOnSendResults.
                case ChangeReasons.UserChanged:
                    this.LegacyColumnsOutput.SendResults(heat);
                    this.AlgeVersatileExchangeOutput.SendResults(heat);
                    if (Settings.ScreensClient.ShowResultlistOnSendResults)
                        this.ScreensClient.ShowResultlist(heat);
                    this.Infosystem.send_heat(heat);
                    this.OptiXmlSockets.OnHeatDataChanged(heat);
                    this.OptiXmlExport.ExportResults(heat);
                    this.LegacyExcelTextFileExport.ExportResults(heat);
                    this.FinishLynxExport.ExportResults(heat);
                    this.HttpExchange.OnHeatResults(heat);
                    break;
                // Inserting a time by right click always updates the NSW harness scoreboard and
                // the info system. The XML sockets are updated only when
                // SendResultlistOnHeatDataChanged is enabled.
                case ChangeReasons.RightClickInsertTime:
                    this.NSWHarnessScoreboardOutput.SendResults(heat);
                    this.Infosystem.send_heat(heat);
                    if (this.Settings.OptiXmlSocket.SendResultlistOnHeatDataChanged)
                        this.OptiXmlSockets.OnHeatDataChanged(heat);
                    break;
                // DataChanged always goes to the info system. The XML sockets and the Alge
                // versatile output each follow their own SendResultlistOnHeatDataChanged flag.
                case ChangeReasons.DataChanged:
                    this.Infosystem.send_heat(heat);
                    if (this.Settings.OptiXmlSocket.SendResultlistOnHeatDataChanged)
                        this.OptiXmlSockets.OnHeatDataChanged(heat);
                    if (this.Settings.AlgeVersatileExchangeProtocolOutput.SendResultlistOnHeatDataChanged)
                        this.AlgeVersatileExchangeOutput.SendResults(heat);
                    break;
                // A heat without results only triggers startlist sending, and each target needs
                // its own on-heat-change flag.
                case ChangeReasons.UserChangedToAHeatWithNoResultsInIt:
                    if (this.Settings.NSWHarnessStartlistScoreboardOutput.SendOutOnHeatChange)
                        this.NSWHarnessStartlistScoreboard.SendStartlist(heat);
                    if (this.Settings.OptiXmlSocket.SendStartlistOnHeatChange)
                        this.OptiXmlSockets.ExportStartlist(heat);
                    break;
                // PushStartlistFromUser also lands here and is handled after the switch. Any other
                // reason sends nothing through the switch.
                default:
                    break;
            }
            // For DataChanged and RightClickInsertTime, the screens result list is refreshed only
            // while it is on air and UpdateResultlistWhenHeatChanges is set. Example: a result
            // list not on air stays off even with the setting enabled.
            if (reason == ChangeReasons.DataChanged || reason == ChangeReasons.RightClickInsertTime)
            {
                if (this.ScreensClient.IsResultlistOnAir && this.Settings.ScreensClient.UpdateResultlistWhenHeatChanges)
                    this.ScreensClient.ShowResultlist(heat);
            }
            // A user push sends the startlist to the NSW startlist scoreboard and the XML sockets
            // without checking settings. Only the screens startlist depends on
            // ShowStartlistOnHeatChange.
            if (reason == ChangeReasons.PushStartlistFromUser)
            {
                this.NSWHarnessStartlistScoreboard.SendStartlist(heat);
                if (this.Settings.ScreensClient.ShowStartlistOnHeatChange)
                    this.ScreensClient.ShowStartlist(heat);
                this.OptiXmlSockets.ExportStartlist(heat);
            }
        }
        /// <summary>
        /// Processes the given heat and competitor and sends the data to all defined endpoints. Additional information are set in the parameter <paramref name="portSettings"/>
        /// </summary>
        /// <param name="heat">The heat to send.</param>
        /// <param name="competitor">The competitor to send.</param>
        /// <param name="portSettings">The port settings to send.</param>
        public void ProcessHeatChanged(OptiHeat heat, OptiCompetitorResults competitor, object portSettings)
        {
            // Holds the endpoint name for the log. When no settings object matches, nothing is
            // sent and the log line names no port.
            string s = "";
            // Matching is by object identity, and the first match in this chain wins. An equal but
            // separately created settings object matches nothing.
            if (object.ReferenceEquals(portSettings, this.Settings.NSWHarnessScoreboardOutput))
            {
                this.NSWHarnessScoreboardOutput.SendResults(heat);
                s = "NSW Harness Scoreboard";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.NSWHarnessStartlistScoreboardOutput))
            {
                this.NSWHarnessStartlistScoreboard.SendStartlist(heat);
                s = "NSW Harness Startlist Scoreboard";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.AlgeOutputPort))
            {
                this.AlgeOutput.SendResults(heat);
                s = "Alge Versatile Exchange Protocol";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.AlgeVersatileExchangeProtocolOutput))
            {
                this.AlgeVersatileExchangeOutput.SendResults(heat);
                s = "Alge Old Protocol";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.LegacyColumnsOutput))
            {
                this.LegacyColumnsOutput.SendResults(heat);
                s = "Legacy Columns Protocol";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.LegacyExcelTextFileExport))
            {
                this.LegacyExcelTextFileExport.ExportResults(heat);
                s = "Legacy Excel Text File";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.OptiXmlSocket))
            {
                this.OptiXmlSockets.OnHeatDataChanged(heat);
                s = "OPTI XML Sockets";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.OptiXmlExport))
            {
                this.OptiXmlExport.ExportResults(heat);
                s = "OPTI XML Export";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.AthleticaFileExport))
            {
                this.AthleticaFileExport.ExportResults(heat);
                s = "Athletica File Export";
            }
            else if (object.ReferenceEquals(portSettings, this.Settings.FinishLynxExport))
            {
                this.FinishLynxExport.ExportResults(heat);
                s = "FinishLynx Datafile";
            }
            // The log is written after dispatch. An exception thrown by the chosen endpoint
            // therefore skips this line.
            this.RaiseLogEvent(LogLevels.Information, "ProcessHeatChanged with additional port settings: HeatId = " + (heat == null ? "NULL" : heat.Id.ToString()) + ", Portsetting = " + s + ", Competitor = " + (competitor == null ? "NULL" : competitor.ToString()));
        }
        /// <summary>
        /// Processes the cursor time for sending time of manual measurements
        /// </summary>
        /// <param name="competitor">The competitor you want to send the time for</param>
        public void ProcessCursorTime(OptiCompetitorResults competitor)
        {
            // Guards competitor and its Finishtime against null only for building the log text.
            this.RaiseLogEvent(LogLevels.Information, "ProcessCursorTime: CompetitorId = " + (competitor == null ? "NULL" : competitor.Id.ToString()) + ", Time = " + (competitor == null || competitor.Finishtime == null ? "NULL" : competitor.Finishtime.ToString()) + ", Rank = " + (competitor == null ? "NULL" : competitor.Rank.ToString()));
            // Sends the single competitor to the per-competitor overloads. Unlike the heat timing
            // methods, this does not check the focus heat.
            this.LegacyColumnsOutput.SendResults(competitor);
            this.AlgeOutput.SendResults(competitor);
            this.AlgeDisplayOutput.ShowResult(competitor);
            this.AlgeVersatileExchangeOutput.SendResults(competitor);
            this.ScreensClient.UpdateLiveLayout(competitor);
        }
        #endregion
        #region HeatFinish / Start / Wind
        #region HeatFinish
        /// <summary>
        /// Sets the new heat in focus of the finish
        /// </summary>
        public void SetFinishFocusHeat(OptiHeat finishFocusHeat)
        {
            // Builds the focus state from the heat's stored times. Runtime takes precedence over
            // Starttime: a heat with both a positive runtime and a positive start time becomes
            // Finished.
            this.RaiseLogEvent(LogLevels.Information, "SetFinishFocusHeat: HeatId = " + (finishFocusHeat == null ? "NULL" : finishFocusHeat.Id.ToString()));
            this.OptiHeatInFocus = finishFocusHeat;
            // No heat means no focus. The mode becomes Clear and no finish is exposed.
            if (finishFocusHeat == null)
            {
                this.HeatRuntimeMode = HeatRuntimeModes.Clear;
                this.HeatFinish = null;
            }
            else if (finishFocusHeat.Runtime != null && finishFocusHeat.Runtime.Value > 0)
            {
                this.HeatFinish = new HeatFinish()
                {
                    HeatId = finishFocusHeat.Id,
                    EventId = finishFocusHeat.EventId,
                    Runtime = finishFocusHeat.Runtime,
                    RuntimePrecision = finishFocusHeat.RuntimePrecision
                };
                this.HeatRuntimeMode = HeatRuntimeModes.Finished;
            }
            else if (finishFocusHeat.Starttime != null && finishFocusHeat.Starttime.Value > 0)
            {
                this.HeatRuntimeMode = HeatRuntimeModes.InProgress;
            }
            else
            {
                // Neither a positive runtime nor a positive start time: the heat waits for its
                // start. HeatFinish carries ids and precision but no runtime. Example: Runtime 0
                // and Starttime null end here.
                this.HeatFinish = new HeatFinish()
                {
                    HeatId = finishFocusHeat.Id,
                    EventId = finishFocusHeat.EventId,
                    RuntimePrecision = finishFocusHeat.RuntimePrecision
                };
                this.HeatRuntimeMode = HeatRuntimeModes.WaitingForStart;
            }
            // The screens client is told about the new heat after mode and finish have been
            // updated.
            this.ScreensClient.UpdateHeatName();
        }
        #endregion
        #region StartFocusHeats
        /// <summary>
        /// / Sets the new heats in start focus (two heats)
        /// </summary>
        public void SetStartFocusHeats(List<OptiHeat> startFocusHeats)
        {
            this.RaiseLogEvent(LogLevels.Information, "SetStartFocusHeats: " + (startFocusHeats == null ? 0 : startFocusHeats.Count).ToString() + " heats");
            // A null list is stored as an empty list so the field is never null.
            this.StartFocusHeats = startFocusHeats ?? new List<OptiHeat>();
        }
        #endregion
        #region RecordingFocusHeats
        /// <summary>
        /// Replaces the recording focus list and logs its count, with null stored as an empty list.
        /// </summary>
        public void SetRecodingFocusHeats(List<OptiHeat> recordingFocusHeats)
        {
            this.RaiseLogEvent(LogLevels.Information, "SetRecodingFocusHeats: " + (recordingFocusHeats == null ? 0 : recordingFocusHeats.Count).ToString() + " heats");
            this.RecordingFocusHeats = recordingFocusHeats ?? new List<OptiHeat>();
        }
        #endregion
        #endregion
        /// <summary>
        /// HeatRuntimeModes moves as follows. Clear when there is no focus heat. WaitingForStart
        /// before a valid start or after a false start. InProgress after a valid start or
        /// SetDisplayBoardContinue. Finished after a positive runtime.
        /// </summary>
        public enum HeatRuntimeModes
        {
            Clear,
            WaitingForStart,
            InProgress,
            Finished
        }
        /// <summary>
        /// Starts as Clear, matching the state of having no focus heat.
        /// </summary>
        public HeatRuntimeModes HeatRuntimeMode { get; set; } = HeatRuntimeModes.Clear;
        /// <summary>
        /// In focus heat for heat column in focus of finish
        /// </summary>
        public HeatFinish HeatFinish { get; set; }
        /// <summary>
        /// In focus heat for wind indication
        /// </summary>
        public HeatWind HeatWind { get; set; }

        /// <summary>
        /// Processes the heat start and sends it to all active protocols
        /// </summary>
        public void ProcessHeatStart(HeatStart start)
        {
            // Logs first, treating a null start as NULL in the message. The handling below runs
            // only with a focus heat.
            this.RaiseLogEvent(LogLevels.Information, "ProcessHeatStart: HeatId = " + (start == null ? "NULL" : start.HeatId.ToString()) + ", Timestamp = " + (start == null || start.TimeOfDay == null ? "NULL" : start.TimeOfDay.ToString()));
            // Without a focus heat every start signal is ignored.
            if (this.OptiHeatInFocus == null)
                return;
            // Starts for any heat other than the focus heat are ignored apart from the log line.
            if (this.OptiHeatInFocus.Id == start.HeatId)
            {
                // A TimeOfDay of zero or more is a valid start. A null or negative value is
                // treated as a false start. Zero is accepted here, whereas runtimes elsewhere must
                // be greater than zero.
                if (start.TimeOfDay != null && start.TimeOfDay.Value >= 0)
                {
                    // The start time is written into the focus heat object itself. Calling
                    // SetFinishFocusHeat again with that same object then yields InProgress when
                    // the time is positive.
                    this.OptiHeatInFocus.Starttime = start.TimeOfDay;
                    this.HeatRuntimeMode = HeatRuntimeModes.InProgress;
                    // HeatFinish is cleared while the heat runs; ProcessHeatFinish sets it again.
                    this.HeatFinish = null;
                    this.AlgeVersatileExchangeOutput.SendStart(start);
                    this.ScreensClient.UpdateRuntime();
                    this.ScreensClient.UpdateWind();
                    this.HttpExchange.OnHeatStart(start);
                }
                else
                {
                    //false start signal
                    this.OptiHeatInFocus.Starttime = null;
                    // After a false start the heat returns to WaitingForStart with its start time
                    // removed.
                    this.HeatRuntimeMode = HeatRuntimeModes.WaitingForStart;
                    this.AlgeVersatileExchangeOutput.SendFalseStart(start);
                    this.ScreensClient.UpdateLiveLayout();
                }
                // The Alge output receives the time of day in both branches, including the null or
                // negative value of a false start.
                this.AlgeOutput.SendStart(start.TimeOfDay);
            }
        }
        /// <summary>
        /// Processes the heat intermediate and sends it to all active protocols
        /// </summary>
        /// <param name="intermediate">The heat intermediate object</param>
        public void ProcessHeatIntermediate(HeatIntermediate intermediate)
        {
            // Logs the intermediate with null guards before checking the focus heat.
            this.RaiseLogEvent(LogLevels.Information, "ProcessHeatIntermediate: HeatId = " + (intermediate == null ? "NULL" : intermediate.HeatId.ToString()) + ", Runtime = " + (intermediate == null || intermediate.Runtime == null ? "NULL" : intermediate.Runtime.ToString()));
            if (this.OptiHeatInFocus == null)
                return;
            // Intermediates for any heat other than the focus heat are ignored.
            if (this.OptiHeatInFocus.Id == intermediate.HeatId)
            {
                // Only a positive runtime reaches the versatile output, the screens and the
                // display board. Example: a runtime of 0 skips all three.
                if (intermediate.Runtime != null && intermediate.Runtime.Value > 0)
                {
                    this.AlgeVersatileExchangeOutput.SendIntermediate(intermediate);
                    this.ScreensClient.UpdateIntermediate(intermediate);
                    this.AlgeDisplayOutput.ShowIntermediate(intermediate);
                }
                // The Alge output receives the time of day whether or not the runtime was
                // positive.
                this.AlgeOutput.SendIntermediate(intermediate.TimeOfDay);
            }
        }
        /// <summary>
        /// Processes the heat finish and sends it to all active protocols
        /// </summary>
        /// <param name="finish">The heat finish object</param>
        public void ProcessHeatFinish(HeatFinish finish)
        {
            // Logs the finish with null guards before checking the focus heat.
            this.RaiseLogEvent(LogLevels.Information, "ProcessHeatFinish: HeatId = " + (finish == null ? "NULL" : finish.HeatId.ToString()) + ", Runtime = " + (finish == null || finish.Runtime == null ? "NULL" : finish.Runtime.ToString()));
            if (this.OptiHeatInFocus == null)
                return;
            // Finishes for any heat other than the focus heat are ignored.
            if (this.OptiHeatInFocus.Id == finish.HeatId)
            {
                // A positive runtime finishes the heat. The given finish object becomes
                // HeatFinish, and both the versatile output and the screens are updated.
                if (finish.Runtime != null && finish.Runtime.Value > 0)
                {
                    this.HeatFinish = finish;
                    this.HeatRuntimeMode = HeatRuntimeModes.Finished;
                    this.AlgeVersatileExchangeOutput.SendFinish(finish);
                    this.ScreensClient.UpdateFinish();
                }
                else if (this.OptiHeatInFocus.Starttime == null || this.OptiHeatInFocus.Starttime.Value <= 0)
                {
                    this.HeatRuntimeMode = HeatRuntimeModes.WaitingForStart;
                }
                // The Alge output receives the finish time of day in every case for the focus
                // heat.
                this.AlgeOutput.SendFinish(finish.TimeOfDay);
            }
        }
        /// <summary>
        /// Processes the wind indication
        /// </summary>
        /// <param name="heat">The heat to set</param>
        public void ProcessHeatWind(HeatWind heat)
        {
            // Logs the wind reading with null guards before checking the focus heat.
            this.RaiseLogEvent(LogLevels.Information, "ProcessHeatWind: HeatId = " + (heat == null ? "NULL" : heat.HeatId.ToString()) + ", Wind = " + (heat == null || heat.Wind == null ? "NULL" : heat.Wind.ToString()));
            if (this.OptiHeatInFocus == null)
                return;
            if (this.OptiHeatInFocus.Id == heat.HeatId)
            {
                // Wind is accepted only after a positive start time; a missing start counts as 0.
                // Example: ProcessHeatStart accepts a TimeOfDay of 0, but a heat started at 0
                // still drops its wind here.
                if ((this.OptiHeatInFocus.Starttime?.Value ?? 0) > 0)
                {
                    // Wind value and unit are written into the focus heat itself and also kept in
                    // HeatWind before screens and the versatile output are updated.
                    this.OptiHeatInFocus.Wind = heat.Wind;
                    this.OptiHeatInFocus.WindUnit = heat.WindUnit;
                    this.HeatWind = heat;
                    this.ScreensClient.UpdateWind();
                    this.AlgeVersatileExchangeOutput.SendWind(heat);
                }
            }
        }
        /// <summary>
        /// Processes the channels time.
        /// </summary>
        public void ProcessChannelTime(string channel, Time timestamp, string originalLine = null)
        {
            // Sets the shared Clock from the channel timestamp. GetExportCommentLine reads its
            // date and time from Clock.
            Clock.Set(timestamp);
        }
        #region GetMeetStructure
        /// <summary>
        /// Delegate returning the current meet structure.
        /// </summary>
        public delegate OptiMeet GetMeetStructureHandler();

        /// <summary>
        /// Occurs when get meet structure.
        /// </summary>
        public event GetMeetStructureHandler GetMeetStructure;

        /// <summary>
        /// Raises the get meet structure event handler.
        /// </summary>
        public void RaiseGetMeetStructureEventHandler()
        {
            // Invokes the handler when one is attached. With several handlers, a delegate with a
            // return value yields only the last handler's result.
            if (GetMeetStructure != null) GetMeetStructure();
        }
        #endregion
        #region Log
        /// <summary>
        /// Occurs when log.
        /// </summary>
        public event EventHandler<LogEventArgs> Log;

        /// <summary>
        /// Raises the log event.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <param name="message">The message.</param>
        /// <param name="ex">The ex.</param>
        public void RaiseLogEvent(LogLevels logLevel, string message, Exception ex = null)
        {
            // Empty messages and disabled logging end the call before anything is built. Every
            // accepted message is prefixed so its source is visible in a shared log.
            if (string.IsNullOrEmpty(message)) return;
            if (!Settings.EnableLogging) return;
            message = "Exchange: " + message;
            if (Log != null) Log(this, new LogEventArgs() { LogLevel = logLevel, Message = message, Exception = ex });
        }
        /// <summary>
        /// Occurs when [recording state changed].
        /// </summary>
        public event EventHandler<RecordingEventArgs> RecordingStateChanged;

        /// <summary>
        /// Raises the recording state changed.
        /// </summary>
        /// <param name="record">if set to <c>true</c> [record].</param>
        /// <param name="timeout">The timeout.</param>
        public void RaiseRecordingStateChanged(bool record, TimeSpan timeout)
        {
            // The event args are only created when a handler is attached.
            if (RecordingStateChanged != null)
            {
                RecordingEventArgs recordingEventArgs = new RecordingEventArgs(record, timeout);
                RecordingStateChanged(this, recordingEventArgs);
            }
        }

        #endregion
        #region Import methods
        /// <summary>
        /// Determines whether [is heat import possible].
        /// </summary>
        /// <returns><c>true</c> if [is heat import possible]; otherwise, <c>false</c>.</returns>
        public bool IsHeatImportPossible { get { return true; } }
        /// <summary>
        /// Determines whether [is meet import possible].
        /// </summary>
        /// <returns><c>true</c> if [is meet import possible]; otherwise, <c>false</c>.</returns>
        public bool IsMeetImportPossible { get { return true; } }
        /// <summary>
        /// Queries for filename and gets heats.
        /// </summary>
        /// <returns>List&lt;OptiHeat&gt;.</returns>
        public List<OptiHeat> QueryForFilenameAndGetHeats()
        {
            // Lets the user pick one or more files and collects heats from them. The file type is
            // chosen by extension only, and a cancelled dialog returns an empty list.
            this.RaiseLogEvent(LogLevels.Information, "Query for filename and get heat(s)");
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.Title = "Select Heat(s) to import";
            fileDialog.Filter = "All supported files|*.opti.xml;*.raw;*.lif|OptiSports File (.opti.xml)|*.opti.xml|FinishLynx-Raw File (.raw)|*.raw|FinishLynx Lif-File (.lif)|*.lif";
            // The last used directory is offered only if it still exists, so a removed folder
            // falls back to the dialog's own default.
            if (Directory.Exists(this.Settings.ImportMostRecentDirectory))
                fileDialog.InitialDirectory = this.Settings.ImportMostRecentDirectory;
            List<OptiHeat> heats = new List<OptiHeat>();

            // On cancel, nothing is imported and the remembered directory stays unchanged.
            if ((bool)fileDialog.ShowDialog())
            {
                foreach (string fileName in fileDialog.FileNames)
                {
                    List<OptiHeat> eventHeats = new List<OptiHeat>();
                    // Path.GetExtension returns only the last extension, so a ".opti.xml" file
                    // yields ".xml". Example: "Race1.OPTI.XML" is lowered and routed to the XML
                    // heat import.
                    switch (Path.GetExtension(fileName.ToLower()))
                    {
                        case ".lif":
                            // A legacy race file yields at most one heat. A null result is
                            // skipped.
                            OptiHeat optiHeat = LegacyRaceFilesImport.ProcessHeat(fileName, true);
                            if (optiHeat != null)
                                eventHeats.Add(optiHeat);
                            break;
                        case ".xml":
                            OptiHeat heat = OptiXmlImport.ProcessHeatFile(fileName);
                            if (heat != null)
                                eventHeats.Add(heat);
                            break;
                        case ".raw":
                            // A FinishLynx event file is read as a whole meet. With
                            // ImportAllHeatsIfContainsSingleRoundOnly set, the heats of
                            // single-round events are taken directly.
                            OptiMeet meet = FinishLynxImport.ProcessEventFile(fileName);
                            if (this.Settings.FinishLynxImport.ImportAllHeatsIfContainsSingleRoundOnly)
                                eventHeats = meet.SingleRoundEventHeatsOnly();
                            // If no heats were taken, the user picks them from the meet. Picked
                            // heats go straight into the result and eventHeats stays empty, so the
                            // AddRange below adds nothing twice. Cancelling sets eventHeats to
                            // null.
                            if (eventHeats == null || eventHeats.Count == 0)
                            {
                                SelectHeatFromMeetWindow selectHeatFromEventWindow = new SelectHeatFromMeetWindow(this, meet);
                                if ((bool)selectHeatFromEventWindow.ShowDialog())
                                    heats.AddRange(selectHeatFromEventWindow.SelectedHeats.Where(e => e != null));
                                else
                                    eventHeats = null;
                            }
                            break;
                        default:
                            break;
                    }
                    // Only non-empty per-file results are appended, in the order the files were
                    // selected.
                    if (eventHeats != null && eventHeats.Count > 0)
                        heats.AddRange(eventHeats);

                }
                this.RaiseLogEvent(LogLevels.Information, "Asked for filename, received file(s), returning with heats.");
                // FileName is the first selected file, so its folder becomes the next initial
                // directory.
                Settings.ImportMostRecentDirectory = Path.GetDirectoryName(fileDialog.FileName);
            }
            return heats;
        }
        /// <summary>
        /// Queries for filename and gets the meet structure
        /// </summary>
        /// <returns>List of OptiHeats</returns>
        public OptiMeet QueryForFilenameAndGetMeet()
        {
            // Lets the user pick a single meet file. An unsupported extension or a cancelled
            // dialog returns null.
            this.RaiseLogEvent(LogLevels.Information, "Query for filename and get meet");
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = "Select Meet to import";
            fileDialog.Filter = "OptiSports File (.opti.xml)|*.opti.xml|FinishLynx Event-File (.raw)|*.raw";
            if (Directory.Exists(this.Settings.ImportMostRecentDirectory))
                fileDialog.InitialDirectory = this.Settings.ImportMostRecentDirectory;
            OptiMeet meet = null;
            if ((bool)fileDialog.ShowDialog())
            {
                // As in the heat import, ".opti.xml" is matched by its final ".xml" extension.
                switch (Path.GetExtension(fileDialog.FileName.ToLower()))
                {
                    case ".xml":
                        meet = OptiXmlImport.ProcessMeetFile(fileDialog.FileName);
                        break;
                    case ".raw":
                        meet = FinishLynxImport.ProcessEventFile(fileDialog.FileName);
                        break;
                    default:
                        break;
                }
                this.RaiseLogEvent(LogLevels.Information, "Asked for meet, received one.");
                // The directory is remembered whenever a file was chosen, even if no meet was
                // produced.
                Settings.ImportMostRecentDirectory = Path.GetDirectoryName(fileDialog.FileName);
            }
            return meet;
        }

        /// <summary>
        /// Merges the information by from the GetMeetStructure() handler into our imported heats
        /// </summary>
        /// <param name="meet">The meet object</param>
        private void MergeInformation(OptiMeet meet)
        {
            // Fetches the current meet structure once and passes it down, so each heat does not
            // call the handler again. Sessions, events and heats of the given meet get their Ids
            // rewritten in place.
            OptiMeet meetStructure = GetMeetStructure();
            foreach (OptiSession session in meet.Sessions)
            {
                MergeInformationSession(session, meetStructure);
                foreach (OptiEvent thisEvent in session.Events)
                {
                    MergeInformationEvent(thisEvent, meetStructure);
                    foreach (OptiHeat heat in thisEvent.Heats)
                        MergeInformationHeat(heat, meetStructure);
                }
            }
        }
        /// <summary>
        /// Merges the information for the event element
        /// </summary>
        /// <param name="meetEvent">The event from heat</param>
        /// <param name="currentMeetStructure">The meet structure from the GetMeetStructure() handler</param>
        private void MergeInformationEvent(OptiEvent meetEvent, OptiMeet currentMeetStructure)
        {
            //Lets match the event tags, if no tags available in any of my event OR the timy event we dont need to correct the Id, we will find the event with the
            //event id as provided in the OptiHeat structure
            if (!string.IsNullOrEmpty(meetEvent.Tag))
            {
                foreach (OptiSession optiSession in currentMeetStructure.Sessions)
                {
                    foreach (OptiEvent optiEvent in optiSession.Events)
                    {
                        if (!string.IsNullOrEmpty(optiEvent.Tag))
                            if (optiEvent.Tag.ToLower() == meetEvent.Tag.ToLower())
                            {
                                meetEvent.Id = optiEvent.Id;
                                return;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Merges the information for the session element
        /// </summary>
        /// <param name="session">The session from heat</param>
        /// <param name="currentMeetStructure">The meet structure from the GetMeetStructure() handler</param>
        private void MergeInformationSession(OptiSession session, OptiMeet currentMeetStructure)
        {
            //Lets match the session tags, if no tags available we dont need to correct the Id, we will find the session with the
            //session id as provided in the OptiHeat structure
            if (!string.IsNullOrEmpty(session.Tag))
            {
                foreach (OptiSession optiSession in currentMeetStructure.Sessions)
                {
                    if (!string.IsNullOrEmpty(optiSession.Tag))
                        if (optiSession.Tag.ToLower() == session.Tag.ToLower())
                        {
                            session.Id = optiSession.Id;
                            return;
                        }
                }
            }
        }
        /// <summary>
        /// Merges the heat tag. Because we are only receiving legacy heat structures from timy we have to search the event ids and heat ids by the heat tag
        /// </summary>
        /// <param name="heat">The heat to receive the corrections</param>
        private void MergeInformationHeat(OptiHeat heat, OptiMeet currentMeetStructure = null)
        {
            // Heats without a tag keep their Id. When no structure is passed in, it is requested
            // from the GetMeetStructure handler here.
            if (!string.IsNullOrEmpty(heat.Tag))
            {
                if (currentMeetStructure == null)
                    currentMeetStructure = GetMeetStructure();

                foreach (OptiSession session in currentMeetStructure.Sessions)
                {
                    foreach (OptiEvent thisEvent in session.Events)
                    {
                        foreach (OptiHeat garbeHeat in thisEvent.Heats)
                        {
                            // Sessions, events and heats are searched in order. Example: tags "H1"
                            // and "h1" match, and the imported heat takes the structure heat's Id.
                            if (!string.IsNullOrEmpty(garbeHeat.Tag))
                                if (garbeHeat.Tag.ToLower() == heat.Tag.ToLower())
                                {
                                    heat.Id = garbeHeat.Id;
                                    RaiseLogEvent(LogLevels.Information, "Heat " + heat.HeatName + " with old Tag [" + heat.Tag + "] merged with new Id [" + garbeHeat.Id.ToString() + "]");
                                    return;
                                }
                        }
                    }
                }
            }
            // Reached only when the heat has no tag or no matching tag was found. A successful
            // merge returns before this line.
            RaiseLogEvent(LogLevels.Information, "Heat " + heat.HeatName + " cannot be merged with any heatId.");
        }
        #endregion

        #region GetExportCommentLine

        /// <summary>
        /// Gets the export comment line.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string GetExportCommentLine()
        {
            // The date has a two-digit day, a two-digit month and a four-digit year separated by
            // points. The time uses the current culture's long time pattern.
            return "Original Export: " + Clock.CurrentDateTime.ToString("dd.MM.yyyy") + " " + Clock.CurrentDateTime.ToLongTimeString();
        }

        #endregion
        #region DisplayBoard
        /// <summary>
        /// Shared by all instances. The de-DE culture uses a comma as decimal separator, unlike
        /// InvariantFormat below.
        /// </summary>
        internal static CultureInfo Culture = new CultureInfo("de-DE");
        /// <summary>
        /// The culture of file and protocol numbers: a point as decimal separator on every machine.
        /// </summary>
        internal static readonly CultureInfo InvariantFormat = CultureInfo.InvariantCulture;
        /// <summary>
        /// Separates a file dialog filter's description from its pattern.
        /// </summary>
        internal const string ExtensionSeparator = "|";
        /// <summary>
        /// The shift mode is forwarded only to the Alge display output.
        /// </summary>
        public void SetDisplayboardShiftMode(DisplayDaytimeShiftModes shiftMode)
        {
            this.AlgeDisplayOutput.SetShiftMode(shiftMode);
        }
        /// <summary>
        /// Read by ProcessVideowallLive to choose between the live layout and the clock.
        /// </summary>
        private DisplayOutputModes DisplayOutputMode;
        /// <summary>
        /// Stores the mode, then forwards it to the display board and to the screens client. The
        /// screens client also receives the last videowall heat, which is null if
        /// ProcessVideowallLive has not run.
        /// </summary>
        public void SetDisplayboardMode(DisplayOutputModes displayMode)
        {
            this.DisplayOutputMode = displayMode;
            this.AlgeDisplayOutput.SetMode(displayMode);
            this.ScreensClient.SetDisplayMode(displayMode, this.OptiHeatInFocusForVideowall);
        }
        /// <summary>
        /// Sets the display board to continue mode
        /// </summary>
        public void SetDisplayBoardContinue()
        {
            // Forces InProgress without changing the focus heat's start time or HeatFinish, then
            // refreshes runtime and wind on the screens.
            this.HeatRuntimeMode = HeatRuntimeModes.InProgress;
            this.ScreensClient.UpdateRuntime();
            this.ScreensClient.UpdateWind();
        }
        public void SetFinishMode(FinishModes mode)
        {
        }
        #endregion
    }
}
