/*
 * Drives the screen layouts for the exchange's heat in focus. It loads and shows live, clock,
 * start list, result list and sponsor layouts. Only the live and clock layouts are kept in fields,
 * so later Update calls can patch them in place. Every Update method returns early while no live
 * layout is loaded. Showing a full-screen list or sponsors unloads the live and clock layouts.
 * IsResultlistOnAir records whether a result list was the last list shown. SetDisplayMode stores
 * the mode that UpdateRuntime uses to bring the live layout back automatically.
 */
using System;
using System.Data;
using System.Windows;

using Screens.Exchange;
using Screens.Exchange.Packets;
using Screens.Exchange.UserControls;

using evdaro.Assorted;
using evdaro.Communication;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
	public class ScreensClient : ScreenClient
	{
		// Fields
		private OptiExchange optiExchange;
		/// <summary>
		/// The Settings cast to the Opti type. The constructor reads Enabled from it straight away,
		/// so the settings passed to the base must be OptiScreensClientSettings.
		/// </summary>
		internal OptiScreensClientSettings _optiSettings;
		/// <summary>
		/// Null means no live layout is on screen. Each Update method tests this before touching
		/// the layout.
		/// </summary>
		private ScreensClientLayout liveLayout = null;
		private ScreensClientLayout clockLayout = null;
		private bool _onAirResultlist;
		/// <summary>
		/// The last mode given to SetDisplayMode.
		/// </summary>
		private DisplayOutputModes displayMode;

		// Methods
		private void loadLiveLayout(string filename)
		{
			liveLayout = LoadLayout(filename, "Live");
		}
		private void unloadLiveLayout()
		{
			liveLayout?.Unload();
			// Clearing the field makes later Update calls skip the unloaded layout.
			liveLayout = null;
		}
		private void loadClockLayout(string filename)
		{
			clockLayout = LoadLayout(filename, "Clock");
		}
		private void unloadClockLayout()
		{
			clockLayout?.Unload();
			clockLayout = null;
		}

		public ScreensClient(OptiExchange optiExchange) : base(null, optiExchange.Settings.ScreensClient)
		{
			this.optiExchange = optiExchange;
			_optiSettings = Settings as OptiScreensClientSettings;

			if (_optiSettings.Enabled)
				Connect();
		}

		internal void UpdateRuntime()
		{
			// With ShowLiveLayoutOnStart set, a missing live layout is brought back only in All
			// mode. In any other mode the method stops here.
			if (liveLayout == null && _optiSettings.ShowLiveLayoutOnStart)
			{
				switch (displayMode)
				{
					case DisplayOutputModes.All:
						ShowLiveLayout(optiExchange.OptiHeatInFocus);
						break;

					default:
						return;
				}
			}

			// ShowLiveLayout leaves the field null when there is no heat in focus.
			if (liveLayout == null)
				return;

			evdaro.Competition.Time runtime = evdaro.Competition.Clock.CurrentTime.Subtract(optiExchange.OptiHeatInFocus.Starttime);
			// Negative runtime, meaning the clock is still before the start time, is shown as
			// zero.
			if (runtime.Value < 0)
				runtime.Value = 0;

			// With no start time, or one at or below zero, both runtime fields are blanked.
			if (optiExchange.OptiHeatInFocus.Starttime == null || optiExchange.OptiHeatInFocus.Starttime.Value <= 0)
			{
				liveLayout.CallMethod("Runtime", "SetValue", new object[] { "" });
				liveLayout.CallMethod("hidRuntime", "SetValue", new object[] { "" });
				return;
			}
			else if (runtime.TotalSeconds > 1)
			{
				liveLayout.CallMethod("Runtime", "SetSeconds", new object[] { runtime });
				liveLayout.CallMethod("hidRuntime", "SetValue", new object[] { "" });
			}
			else
			{
				liveLayout.CallMethod("Runtime", "SetPulse");
				liveLayout.CallMethod("hidRuntime", "SetValue", new object[] { "" });
			}
		}

		internal void UpdateHeatName()
		{
			if (liveLayout == null)
				return;

			// With no heat in focus the heat field is emptied.
			liveLayout.SetProperty("Heat", "Text", optiExchange.OptiHeatInFocus?.HeatName ?? "");
			// hidRuntime is blanked on every heat change, even when no heat is in focus.
			liveLayout.CallMethod("hidRuntime", "SetValue", new object[] { "" });

			if (optiExchange.OptiHeatInFocus == null)
				return;

			// The concatenated name is rebuilt before the wind fields, which are filled from the
			// same heat.
			optiExchange.OptiHeatInFocus.UpdateConcenatedName();
			UpdateLayoutWindInfo(liveLayout, optiExchange.OptiHeatInFocus);
		}

		internal void UpdateIntermediate(evdaro.AdditionalTimingLibrary.OptiExchange.Exchange.HeatIntermediate intermediate)
		{
			if (liveLayout == null)
				return;
			// The runtime is trimmed to the event's precision. The hold time is cast to whole
			// seconds, so a 4.9 s hold becomes 4.
			liveLayout.CallMethod("sldRuntime", "SetValue", new object[] { intermediate.Runtime.ToString(intermediate.RuntimePrecision, false, evdaro.Competition.RoundingMode.Trim), (int)intermediate.HoldTime.TotalSeconds});
			liveLayout.CallMethod("hidRuntimeValue", "SetPropertyValue", new object[] { "Runtime", intermediate.Runtime });
		}

		/// <summary>
		/// This needs a heat in focus whenever HeatFinish is set, because its runtime precision
		/// formats the result.
		/// </summary>
		internal void UpdateFinish()
		{
			if (liveLayout == null)
				return;
			if (optiExchange.HeatFinish == null)
				return;
			liveLayout.CallMethod("RuntimeResult", "SetValue", new object[] { optiExchange.HeatFinish.Runtime.ToString(optiExchange.OptiHeatInFocus.RuntimePrecision, false, evdaro.Competition.RoundingMode.Trim) });
			liveLayout.CallMethod("hidRuntimeResult", "SetPropertyValue", new object[] { "Runtime", optiExchange.HeatFinish.Runtime });
		}

		internal void UpdateWind()
		{
			if (liveLayout == null)
				return;
			// The wind fields are batched between Begin and End so they are applied together.
			liveLayout.BeginSetProperties(false);
			UpdateLayoutWindInfo(liveLayout, optiExchange.OptiHeatInFocus);
			liveLayout.EndSetProperties();
		}

		private void UpdateLayoutWindInfo(ScreensClientLayout layout, Exchange.OptiHeat exchangeHeat)
		{
			if (layout == null)
				return;
			OptiScreensClientSettings settings = Settings as OptiScreensClientSettings;
			// A null heat blanks all wind text and disables both indicators. A heat without a wind
			// value also disables both indicators. With a value, exactly one indicator is enabled,
			// according to WindThreshold.
			layout.SetProperty("WindValueUnit", "Text", exchangeHeat != null ? exchangeHeat.WindValueUnitString : "");
			layout.SetProperty("WindValue", "Text", exchangeHeat != null ? exchangeHeat.WindValueString : "");
			layout.SetProperty("WindUnit", "Text", exchangeHeat != null ? exchangeHeat.WindUnitString : "");
			layout.SetProperty("Wind0AndPositive", "IsEnabled", exchangeHeat != null && exchangeHeat.Wind.HasValue ? exchangeHeat.Wind.Value <= settings.WindThreshold : false);
			layout.SetProperty("WindPositive", "IsEnabled", exchangeHeat != null && exchangeHeat.Wind.HasValue ? exchangeHeat.Wind.Value > settings.WindThreshold : false);
		}

		internal void UpdateLiveLayout()
		{
			if (liveLayout == null)
				return;
			liveLayout.BeginSetProperties(false);
			UpdateLayoutHeatInfo(liveLayout, optiExchange.OptiHeatInFocus);
			if (optiExchange.OptiHeatInFocus != null)
			{
				// An in-progress heat whose start time is negative is downgraded to Clear. This
				// writes back to the shared exchange state, so other readers see Clear too.
				if (optiExchange.HeatRuntimeMode == OptiExchange.HeatRuntimeModes.InProgress && optiExchange.OptiHeatInFocus.Starttime.Value < 0)
					optiExchange.HeatRuntimeMode = OptiExchange.HeatRuntimeModes.Clear;

				switch (optiExchange.HeatRuntimeMode)
				{
					case OptiExchange.HeatRuntimeModes.Clear:
					{
						liveLayout.CallMethod("Runtime", "SetValue", new object[] { "" });
						liveLayout.CallMethod("RuntimeResult", "SetValue", new object[] { "" });
						break;
					}
					case OptiExchange.HeatRuntimeModes.WaitingForStart:
					{
						// While waiting for the start, the runtime field shows a new Time
						// formatted at the heat's precision.
						liveLayout.CallMethod("Runtime", "SetValue", new object[] { new evdaro.Competition.Time().ToString(optiExchange.OptiHeatInFocus.RuntimePrecision, false, evdaro.Competition.RoundingMode.Trim) });
						liveLayout.CallMethod("RuntimeResult", "SetValue", new object[] { "" });
						break;
					}
					case OptiExchange.HeatRuntimeModes.InProgress:
					{
						evdaro.Competition.Time runtime = evdaro.Competition.Clock.CurrentTime.Subtract(optiExchange.OptiHeatInFocus.Starttime);
						if (runtime.Value < 0)
							runtime.Value = 0;
						liveLayout.CallMethod("Runtime", "SetSeconds", new object[] { runtime });
						liveLayout.CallMethod("RuntimeResult", "SetValue", new object[] { "" });
						break;
					}
					case OptiExchange.HeatRuntimeModes.Finished:
					{
						// A finished heat shows its final runtime as text in Runtime and as
						// seconds in RuntimeResult. This needs HeatFinish to be set.
						liveLayout.CallMethod("Runtime", "SetValue", new object[] { optiExchange.HeatFinish.Runtime.ToString(optiExchange.OptiHeatInFocus.RuntimePrecision, false, evdaro.Competition.RoundingMode.Trim) });
						liveLayout.CallMethod("RuntimeResult", "SetSeconds", new object[] { optiExchange.HeatFinish.Runtime });
						break;
					}
					default:
						break;
				}
			}
			else
			{
				liveLayout.CallMethod("Runtime", "SetValue", new object[] { "" });
				liveLayout.CallMethod("RuntimeResult", "SetValue", new object[] { "" });
			}
			liveLayout.EndSetProperties();
		}

		internal void UpdateLiveLayout(Exchange.OptiCompetitorResults result)
		{
			if (liveLayout == null)
				return;
			if (result != null)
			{
				// Only a rank 1 result with a positive display runtime updates the leader time and
				// competitor fields. Any other result leaves the layout unchanged.
				if (result.Rank == 1)
				{
					if (result.RuntimeDisplay != null)
						if (result.RuntimeDisplay.Value > 0)
						{
							liveLayout.CallMethod("Rank1Runtime", "SetValue", new object[] { result.RuntimeDisplayString });
							UpdateLayoutCompetitorInfo(liveLayout, result);
						}
				}
			}
		}

		private void UpdateLayoutCompetitorInfo(ScreensClientLayout layout, Exchange.OptiCompetitorResults result)
		{
			// A null result blanks every competitor field. Flag is bound to the nation string, the
			// same as Nation.
			layout.SetProperty("Name", "Text", result?.Name ?? "");
			layout.SetProperty("Nation", "Text", result?.Nation ?? "");
			layout.SetProperty("Club", "Text", result?.Club ?? "");
			layout.SetProperty("Bib", "Text", result?.Bib.ToString() ?? "");
			layout.SetProperty("Flag", "Source", result?.Nation ?? "");
		}

		/// <summary>
		/// Wind is taken from the exchange's heat in focus, not from the heat passed in. The
		/// competitor fields are cleared before the optional result fills them, so an earlier
		/// leader does not remain on screen. The result list flag is cleared even when output is
		/// disabled.
		/// </summary>
		internal void ShowLiveLayout(Exchange.OptiHeat heat, Exchange.OptiCompetitorResults result = null)
		{
			OptiScreensClientSettings settings = Settings as OptiScreensClientSettings;

			if (settings.Enabled)
			{
				if (heat != null)
				{
					string file = settings.LiveLayout;

					// For example, with a switch value of 5000, a 5000 m heat uses the
					// long-distance layout and a 3000 m heat uses the normal one.
					if (IsLongDistanceHeat(heat))
						file = settings.LiveLongDistanceLayout;

					loadLiveLayout(file);
					UpdateLiveLayout();
					UpdateLayoutWindInfo(liveLayout, optiExchange.OptiHeatInFocus);
					UpdateLayoutCompetitorInfo(liveLayout, null);
					UpdateLiveLayout(result);

					liveLayout.Show();
				}
				else
					unloadLiveLayout();

				// The clock layout is dropped whether the live layout was loaded or removed.
				unloadClockLayout();
			}

			IsResultlistOnAir = false;
		}

		private bool IsLongDistanceHeat(Exchange.OptiHeat heat)
		{
			OptiScreensClientSettings settings = Settings as OptiScreensClientSettings;

			// A switch value of zero, or a heat without a distance, never counts as long distance.
			// The comparison includes the switch value itself.
			if (heat != null && settings.LongDistanceSwitchLiveLayoutMeters > 0 && heat.DistanceMeters != null)
				if (settings.LongDistanceSwitchLiveLayoutMeters <= heat.DistanceMeters.Value)
					return true;

			return false;
		}
		
		public void ShowStartlist(Exchange.OptiHeat heat)
		{
			OptiScreensClientSettings settings = Settings as OptiScreensClientSettings;

			if (settings.Enabled)
			{
				// The start list layout is held only in this local variable, so no Update method
				// changes it later.
				ScreensClientLayout layout = LoadLayout(settings.StartlistLayout);
				layout.BeginSetProperties(false);

				UpdateLayoutHeatInfo(layout, heat);

				ListData startlistLb = new ListData();
				startlistLb.Table.Columns.Add("UniqueID", typeof(int));
				startlistLb.Table.Columns.Add("Lane", typeof(string));
				startlistLb.Table.Columns.Add("Bib", typeof(string));
				startlistLb.Table.Columns.Add("Lastname", typeof(string));
				startlistLb.Table.Columns.Add("Firstname", typeof(string));
				startlistLb.Table.Columns.Add("Name", typeof(string));
				startlistLb.Table.Columns.Add("Club", typeof(string));
				startlistLb.Table.Columns.Add("Nation", typeof(string));
				startlistLb.Table.Columns.Add("Flag", typeof(string));

				// The running counter gives every row its own key, even when other columns match.
				int unique_id = 0;
				foreach (Exchange.OptiCompetitorResults result in heat.Competitors)
				{
					DataRow row = startlistLb.Table.NewRow();
					row["UniqueID"] = unique_id++;
					row["Lane"] = result.LaneString;
					row["Bib"] = result.BibString;
					row["Lastname"] = result.Lastname;
					row["Firstname"] = result.Firstname;
					// Name is built as last name, a space, then first name.
					row["Name"] = result.Lastname + " " + result.Firstname;
					row["Club"] = result.Club;
					row["Nation"] = result.Nation;
					row["Flag"] = result.Nation;
					startlistLb.Table.Rows.Add(row);
				}

				layout.SetProperty("WozoStartlist", "DataList", startlistLb);

				layout.EndSetProperties();
				layout.Show();
				// The live and clock layouts are unloaded after the start list is shown.
				unloadClockLayout();
				unloadLiveLayout();
			}

			IsResultlistOnAir = false;
		}

		public bool IsResultlistOnAir
		{
			get { return _onAirResultlist; }
			set { _onAirResultlist = value; }
		}

		internal void ShowResultlist(Exchange.OptiHeat heat)
		{
			OptiScreensClientSettings settings = Settings as OptiScreensClientSettings;

			if (settings.Enabled)
			{
				// A heat with no results yet falls back to the start list. ShowStartlist clears
				// IsResultlistOnAir, but the line below sets it true again, so the flag is true
				// after either branch.
				if (heat.AnyCompetitorHasResults)
				{
					ScreensClientLayout layout = LoadLayout(settings.ResultlistLayout);
					layout.BeginSetProperties(false);
					UpdateLayoutHeatInfo(layout, heat);
					// Wind shown here comes from the listed heat itself.
					UpdateLayoutWindInfo(layout, heat);

					ListData resultsLb = new ListData();
					resultsLb.Table.Columns.Add("UniqueID", typeof(int));
					resultsLb.Table.Columns.Add("Rank", typeof(string));
					resultsLb.Table.Columns.Add("Lane", typeof(string));
					resultsLb.Table.Columns.Add("Bib", typeof(string));
					resultsLb.Table.Columns.Add("Lastname", typeof(string));
					resultsLb.Table.Columns.Add("Firstname", typeof(string));
					resultsLb.Table.Columns.Add("Name", typeof(string));
					resultsLb.Table.Columns.Add("Club", typeof(string));
					resultsLb.Table.Columns.Add("Nation", typeof(string));
					resultsLb.Table.Columns.Add("Flag", typeof(string));
					resultsLb.Table.Columns.Add("Result", typeof(string));

					int unique_id = 0;
					foreach (Exchange.OptiCompetitorResults result in heat.Competitors)
					{
						DataRow row = resultsLb.Table.NewRow();
						row["UniqueID"] = unique_id++; // so competitors with same rank do not disappear
						row["Rank"] = result.RankString;
						row["Lane"] = result.LaneString;
						row["Bib"] = result.BibString;
						row["Lastname"] = result.Lastname;
						row["Firstname"] = result.Firstname;
						row["Name"] = result.Lastname + " " + result.Firstname;
						row["Club"] = result.Club;
						row["Nation"] = result.Nation;
						row["Flag"] = result.Nation;
						row["Result"] = result.ResultString;

						resultsLb.Table.Rows.Add(row);
					}

					layout.SetProperty("Resultlist", "DataList", resultsLb);
					layout.EndSetProperties();
					layout.Show();
					unloadClockLayout();
					unloadLiveLayout();
				}
				else
					ShowStartlist(heat);

				IsResultlistOnAir = true;
			}
		}

		private void UpdateLayoutHeatInfo(ScreensClientLayout layout, Exchange.OptiHeat heat)
		{
			if (layout == null)
				return;
			// A null heat blanks all five heat text fields.
			layout.SetProperty("Meeting", "Text", heat?.MeetingName ?? "");
			layout.SetProperty("Session", "Text", heat?.SessionName ?? "");
			layout.SetProperty("Event", "Text", heat?.EventName ?? "");
			layout.SetProperty("Heat", "Text", heat?.HeatName ?? "");
			layout.SetProperty("ConcenatedHeat", "Text", heat?.ConcenatedName ?? "");
		}

		internal void ShowSponsors()
		{
			OptiScreensClientSettings settings = Settings as OptiScreensClientSettings;

			if (settings.Enabled)
			{
				ScreensClientLayout layout = LoadLayout(settings.SponsorsLayout, "Sponsors");
				// The sponsor layout receives the folder setting through its sicPath element.
				// IsResultlistOnAir is left unchanged.
				layout.SetProperty("sicPath", "Path", settings.SponsorsPath);
				layout.Show();

				unloadClockLayout();
				unloadLiveLayout();
			}
		}

		internal void ShowClock()
		{
			OptiScreensClientSettings settings = Settings as OptiScreensClientSettings;

			if (settings.Enabled)
			{
				// The clock layout is kept in a field so that live and list views can later unload
				// it. Only the live layout is dropped here.
				loadClockLayout(settings.ClockLayout);
				clockLayout.Show();

				unloadLiveLayout();
			}
		}

		internal void SetDisplayMode(DisplayOutputModes displayMode, Exchange.OptiHeat heat = null)
		{
			switch (displayMode)
			{
				// All mode always reloads the live layout. With a null heat this removes the live
				// layout.
				case DisplayOutputModes.All:
				{
					ShowLiveLayout(heat);
					break;
				}
				default:
				{
					// Daytime switches to the clock only while a live layout is on screen. Any
					// other mode changes nothing on screen.
					if (liveLayout != null)
						switch (displayMode)
						{
							case DisplayOutputModes.Daytime:
							{
								ShowClock();
								break;
							}
						}
					break;
				}
			}
			// The mode is stored after acting on it. UpdateRuntime reads it on its next call to
			// decide whether to restore the live layout.
			this.displayMode = displayMode;
		}
	}
}
