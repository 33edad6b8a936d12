using evdaro.AdditionalTimingLibrary.Localization;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Wpf;
using evdaro.Competition;
using evdaro.Display;
using evdaro.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	/// <summary>
	/// Zobrazovace pro sdílení s ALGE (Digital Line, 7-segment displej)
	/// </summary>
	/// <seealso cref="evdaro.Communication.MultipleCommunication&lt;evdaro.AdditionalTimingLibrary.OptiExchange.AlgeDisplayOutputPort, evdaro.AdditionalTimingLibrary.OptiExchange.AlgeDisplayOutputPortSettings&gt;" />
	public class AlgeDisplayOutput : MultipleCommunication<AlgeDisplayOutputPort, AlgeDisplayOutputPortSettings>
	{
		internal OptiExchange _optiExchange;

		/// <summary>
		/// Inicializuje novou instanci třídy <see cref="AlgeDisplayOutput"/>.
		/// </summary>
		/// <param name="optiExchange">OptiExchange pro orchestraci</param>
		public AlgeDisplayOutput(OptiExchange optiExchange)
			: base(optiExchange.Settings.AlgeDisplayOutput.Ports)
		{
			_optiExchange = optiExchange;

			// The ports are created by the base class from the settings. Their send loops start
			// here, after _optiExchange is set, because the loop reads it.
			Ports.ForEach(a => a.Initialize(this));
		}

		public void Reconnect()
		{
			Ports.ForEach(a => a.Reconnect());
		}

		/// <summary>
		/// Zobrazit výsledek závodníka
		/// </summary>
		/// <param name="competitor">Závodník</param>
		public void ShowResult(OptiCompetitorResults competitor)
		{
			Ports.ForEach(a => a.Show(competitor));
		}

		/// <summary>
		/// Nastaví režim zobrazování (čas, datum atp.)
		/// </summary>
		/// <param name="displayMode">Režim zobrazovačů</param>
		public void SetMode(DisplayOutputModes displayMode)
		{
			Ports.ForEach(a => a._portSettings.Mode = displayMode);
		}

		/// <summary>
		/// Nastaví výchozí posunutí pro režim času 
		/// </summary>
		/// <param name="shiftMode">Režim Posunutí</param>
		public void SetShiftMode(DisplayDaytimeShiftModes shiftMode)
		{
			Ports.ForEach(a => a._portSettings.ShiftMode = shiftMode);
		}

		/// <summary>
		/// Zobrazit měřený mezičas na výstupech
		/// </summary>
		/// <param name="intermediate">Intermediate to be displayed</param>
		internal void ShowIntermediate(HeatIntermediate intermediate)
		{
			Ports.ForEach(a => a.ShowIntermediate(intermediate));
		}
	}

	/// <summary>
	/// Nastavení zobrazovačů pro sdílení s ALGE (Digital Line, 7-segment displej)
	/// </summary>
	[TypeConverter(typeof(ExpandableConverter<AlgeDisplayOutputSettings>))]
	public class AlgeDisplayOutputSettings
	{
		/// <summary>
		/// Spojení portu pro zobrazovače
		/// </summary>
		[LocalizedCategory("EnhancedSettings")]
		public AlgeDisplayOutputPortSettings[] Ports { get; set; } = new AlgeDisplayOutputPortSettings[0];
	}

	/// <summary>
	/// Port zobrazovače pro sdílení s ALGE (Digital Line, 7-segment displej)
	/// </summary>
	/// <seealso cref="evdaro.Display.GazDLine" />
	public class AlgeDisplayOutputPort : GazDLine
	{
		private AlgeDisplayOutput _algeDisplayOutput;
		internal AlgeDisplayOutputPortSettings _portSettings;

		/// <summary>
		/// The port's line end, which separates two board lines sent together.
		/// </summary>
		private string lineEndParsed => new string(Settings.LineEndDelimiter.Select(c => (char)c).ToArray());

		private OptiCompetitorResults winnerIntermediate;
		private DateTime? pinTime;
		private DateTime releaseTime = DateTime.MinValue;
		private HeatIntermediate heatIntermediate;
		/// <summary>
		/// Guards heatIntermediate and pinTime, which ShowIntermediate sets from another thread.
		/// </summary>
		private readonly object intermediateLock = new object();

		/// <summary>
		/// Inicializuje novou instanci třídy <see cref="AlgeDisplayOutputPort"/>.
		/// </summary>
		/// <param name="synchronizeObject">Objekt pro invokaci metod v odpovídajícím threadu</param>
		/// <param name="settings">Nastavení portu</param>
		public AlgeDisplayOutputPort(ISynchronizeInvoke synchronizeObject, AlgeDisplayOutputPortSettings settings)
			: base(synchronizeObject, settings)
		{
			_portSettings = settings;
			Connect();
		}

		/// <summary>
		/// Inicializace portu
		/// </summary>
		public void Initialize(AlgeDisplayOutput algeDisplayOutput)
		{
			_algeDisplayOutput = algeDisplayOutput;

			// Each port gets its own background thread, so the threads do not keep the process
			// alive on exit. Initialize must run only once per port, or more loops will send to
			// the same port.
			new Thread(ThreadFunction) { IsBackground = true, Name = nameof(AlgeDisplayOutputPort) }.Start();
		}

		/// <summary>
		/// Smyčka, která průběžně sestavuje a odesílá data na zobrazovač
		/// </summary>
		private void ThreadFunction()
		{
			string lastGazString = "";

			while (true)
			{

				while (Settings.Enabled)
				{
					string gazString = "";


					lock (intermediateLock)
					switch (_portSettings.Mode)
					{
						case DisplayOutputModes.Runtime:

							switch (_algeDisplayOutput._optiExchange.HeatRuntimeMode)
							{
								case OptiExchange.HeatRuntimeModes.Clear:
									// Clear and WaitingForStart drop any stored winner,
									// intermediate and pin, so results from the previous heat are
									// not carried into the next one.
									winnerIntermediate = null;
									heatIntermediate = null;
									pinTime = null;

									gazString = GetString("   ");
									break;

								case OptiExchange.HeatRuntimeModes.WaitingForStart:
									winnerIntermediate = null;
									heatIntermediate = null;
									pinTime = null;

									gazString = GetGazOrDLineString(new Time(), _algeDisplayOutput._optiExchange.HeatFinish?.RuntimePrecision ?? Precision.p0_01);
									break;

								case OptiExchange.HeatRuntimeModes.InProgress:
									// While the heat is running the stored winner is dropped, so
									// only a winner reported after this point is shown at the
									// finish.
									winnerIntermediate = null;

									// An intermediate stays pinned until its hold time runs out.
									// While it is pinned the running clock is not drawn, and once
									// the hold has passed the pin is cleared so the next pass
									// shows the running time again.
									if (pinTime != null && pinTime > DateTime.Now)
									{
										gazString = GetGazOrDLineString(heatIntermediate.Runtime, heatIntermediate.RuntimePrecision);
										// Blanks positions 3 to 5 of the formatted time and drops
										// the character at index 3, so the string must be at least
										// 4 characters long. The same splice is used for the
										// running time and the FIN marker.
										gazString = gazString.Substring(0, 3) + "   " + gazString.Substring(4);
									}
									else
									{
										heatIntermediate = null;
										pinTime = null;
									}

									if (pinTime == null)
									{
										if (_algeDisplayOutput._optiExchange.OptiHeatInFocus != null)
										{
											Time displayTime = Clock.CurrentTime.Subtract(_algeDisplayOutput._optiExchange.OptiHeatInFocus.Starttime);
											// A start time later than the clock would give a
											// negative time, so it is clamped to zero, for example
											// a start at 10:00:05 with the clock at 10:00:03 shows
											// 0.
											if (displayTime.Value < 0) displayTime.Value = 0;
											// The running time is only coarse here: whole seconds
											// on GAZ devices and tenths on other devices. The
											// finished time uses the precision of the heat finish.
											gazString = GetGazOrDLineString(displayTime, GazDLineSettings.DeviceType == DeviceTypes.GAZ ? Precision.p1_1 : Precision.p0_1);
											gazString = gazString.Substring(0, 3) + "   " + gazString.Substring(4);
										}
										else
										{
											gazString = GetString("   ");
										}
									}

									break;

								case OptiExchange.HeatRuntimeModes.Finished:
									heatIntermediate = null;
									pinTime = null;

									// The winner's time is used only when Show has stored a
									// first-ranked competitor with a positive time and this port
									// allows it. Otherwise the heat finish runtime is shown.
									if (winnerIntermediate != null && _portSettings.ShowWinnerTimeWhenAvailable)
									{
										gazString = GetGazOrDLineString(winnerIntermediate.RuntimeDisplay, _algeDisplayOutput._optiExchange.HeatFinish.RuntimePrecision);
									}
									else
									{
										gazString = GetGazOrDLineString(_algeDisplayOutput._optiExchange.HeatFinish.Runtime, _algeDisplayOutput._optiExchange.HeatFinish.RuntimePrecision);
									}

									// Puts "FIN" in positions 3 to 5 and drops index 3, so the
									// board shows that the heat is finished. This applies to both
									// the winner's time and the heat time.
									gazString = gazString.Substring(0, 3) + "FIN" + gazString.Substring(4);
									break;
							}

							break;

						case DisplayOutputModes.Daytime:
							Time currentTime = Clock.CurrentTime;
							switch (_portSettings.ShiftMode)
							{
								case DisplayDaytimeShiftModes.NoShift:
									// The time of day is sent as six digits, HHMMSS. The shifted
									// variant adds two leading spaces so the digits move two
									// places to the right.
									gazString = $"{currentTime.Hours:00}{currentTime.Minutes:00}{currentTime.Seconds:00}";
									break;
								case DisplayDaytimeShiftModes.ShiftTwoDigitsRight:
									gazString = $"  {currentTime.Hours:00}{currentTime.Minutes:00}{currentTime.Seconds:00}";
									break;
							}

							break;
					}

					var serialGazString = gazString;

					if (_portSettings.SendClock)
					{
						// The clock and number commands are appended only over the transport layer
						// or at serial speeds above 2400 baud. At 2400 baud or below only the
						// display string is sent.
						if (this.Settings.Layer != CommunicationSettings.enumLayer.Serial || this.Settings.SerialSettings.Baudrate > 2400)
						{
							string cmdClock = "k" + GetGazOrDLineString(Clock.CurrentTime, Precision.p1_1);
							serialGazString += lineEndParsed + cmdClock;
						}
					}

					if (_portSettings.SendHeatAndEventId)
					{
						if (this.Settings.Layer != CommunicationSettings.enumLayer.Serial || this.Settings.SerialSettings.Baudrate > 2400)
						{
							// Event and heat ids are each trimmed to 3 characters, giving one
							// 6-character field. If there is no heat start time, three spaces are
							// sent instead.
							string eventHeatNumberString = _algeDisplayOutput._optiExchange.OptiHeatInFocus != null ? _algeDisplayOutput._optiExchange.OptiHeatInFocus.EventId.ToString().Trim(3) + _algeDisplayOutput._optiExchange.OptiHeatInFocus.Id.ToString().Trim(3) : "   ";
							string cmdNumber = "N" + GetGazStringForDLine(0, 0, eventHeatNumberString);

							serialGazString += lineEndParsed + cmdNumber;
						}
					}

					// The output is sent only when it changes, so an unchanged display, such as a
					// held intermediate or the same second of day, does not keep the port busy.
					if (serialGazString != lastGazString)
					{
						SendEncapsulated(serialGazString);
					}

					lastGazString = serialGazString;

					// The loop polls about every 10 ms, so a change of mode, intermediate or clock
					// shows up almost at once.
					Thread.Sleep(10);
				}

				// While the port is disabled, the loop checks the Enabled flag again every 5
				// seconds. The thread is never stopped.
				Thread.Sleep(5000);
			}
		}

		/// <summary>
		/// Zapamatuje si výsledek vítěze pro zobrazení po skončení rozběhu
		/// </summary>
		/// <param name="competitor">The Competitor event data</param>
		internal void Show(OptiCompetitorResults competitor)
		{
			// Only a first-ranked competitor with a positive display time is kept. Other results
			// leave the stored winner unchanged.
			if (competitor != null && competitor.Rank == 1 && competitor.RuntimeDisplay != null && competitor.RuntimeDisplay.Value > 0)
			{
				winnerIntermediate = competitor;
			}
		}

		/// <summary>
		/// Zobrazit měřený mezičas na zobrazovačích
		/// </summary>
		/// <param name="intermediate">Intermediate to be displayed</param>
		internal void ShowIntermediate(HeatIntermediate intermediate)
		{
			lock (intermediateLock)
			{
				heatIntermediate = intermediate;
				// The pin is set to now plus the hold time of the intermediate. The loop releases
				// the intermediate once this moment has passed.
				pinTime = DateTime.Now.Add(intermediate.HoldTime);
			}
		}
	}

	/// <summary>
	/// Nastavení portu pro zobrazovače pro sdílení s ALGE (Digital Line, 7-segment displej)
	/// </summary>
	/// <seealso cref="evdaro.Display.GazDLineSettings" />
	[TypeConverter(typeof(ExpandableConverter<AlgeDisplayOutputPortSettings>))]
	public class AlgeDisplayOutputPortSettings : GazDLineSettings
	{
		/// <summary>
		/// Je-li povoleno, posílat čas na zobrazovač
		/// </summary>
		[LocalizedCategory("EnhancedSettings")]
		public bool SendClock { get; set; }

		/// <summary>
		/// Je-li povoleno, posílat eventovou a heatovou adresu na displej (pokud je k dispozici)
		/// </summary>
		[LocalizedCategory("EnhancedSettings")]
		public bool SendHeatAndEventId { get; set; }


		/// <summary>
		/// Je-li povoleno, zobrazovat čas vítěze poslední skupiny po skončení (pokud je v rozhraní dispozici)
		/// </summary>
		[LocalizedCategory("EnhancedSettings")]
		public bool ShowWinnerTimeWhenAvailable { get; set; }

		/// <summary>
		/// Režim displeje, nebo činnost, kterou bude tento displej vykonávat
		/// </summary>
		[LocalizedCategory("EnhancedSettings")]
		public DisplayOutputModes Mode { get; set; }

		/// <summary>
		/// Režim posunu pro režim Daytime
		/// </summary>
		[LocalizedCategory("EnhancedSettings")]
		public DisplayDaytimeShiftModes ShiftMode { get; set; }

		/// <summary>
		/// Zobrazení nastavení ve vlastnostech
		/// </summary>
		public override string ToString()
		{
			List<string> items = new List<string>();
			items.Add(Enabled ? Localization.Strings.StringEnabled : Localization.Strings.StringDisabled);

			if (Enabled)
			{
				if (SendClock) items.Add(Localization.Strings.SendClock);
				items.Add(base.ToString());
			}

			return string.Join(", ", items);
		}

		/// <summary>
		/// Inicializuje novou instanci třídy <see cref="AlgeDisplayOutputPortSettings"/>.
		/// </summary>
		public AlgeDisplayOutputPortSettings()
		{
			// New ports start disabled, with the clock and the event and heat numbers turned on
			// for when the port is enabled.
			Enabled = false;
			SendClock = true;
			SendHeatAndEventId = true;
		}
	}
}
