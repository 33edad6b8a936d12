/*
 * Reads program definitions from the start clock into the settings' Program objects and writes the
 * selected program back. OnLoadProgramsClick clears all programs, queues the queries and sets the
 * progress bar maximum to their count. OnProgramReceived parses each reply into the matching
 * countdown or detail step and advances the bar, enabling saving once the count is reached.
 * SaveProgram sends the selected program's steps and countdowns as one batch run with a status
 * indicator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using evdaro.Competition;
using evdaro.Communication;
using System.Collections.Generic;

namespace QuariRex
{
	public partial class ProgramConfigurationControl : UserControl
	{
		App mApp;
		
		public ProgramConfigurationControl()
		{
			InitializeComponent();
		}
		
		void UserControlLoaded(object sender, EventArgs e)
		{
			mApp = System.Windows.Application.Current as App;
			
			if (mApp == null)
				return;
				
			mApp.Logging.LineReceived += new EventHandler<LineReceivedEventArgs>(OnProgramReceived);	
		
			ProgramComboBox.ItemsSource = mApp.Settings.Programs;			
		}
		
		void OnProgramReceived(object sender, LineReceivedEventArgs e)
		{
			string line = e.Line;

			if (line.StartsWith (ResourceStrings.GetCachedString(19149)))
			{
				// The digit at position 2 selects the program and the digit at position 3 selects
				// the countdown.
				Countdown countdown = mApp.Settings.Programs.FirstOrDefault(p => p.Number == int.Parse(line.Substring(2,1))).Countdowns.FirstOrDefault(c => c.Number == int.Parse(line.Substring(3,1)));
				
				// Four dashes mean no interval, stored as zero; SaveProgram then sends an empty
				// interval for it.
				if (line.Substring (4, 4) == "----")
				{
					countdown.Interval = Time.Zero;
				}
				else
				{
					// One seconds digit at position 4 and two digits at 6–7 become the fraction,
					// so "3.05" style text gives 0:00:03.05.
					int seconds = int.Parse(line.Substring (4, 1));
					int milliseconds = int.Parse(line.Substring (6, 2));
					
					countdown.Interval = new Time ("0:00:" + seconds.ToString("00") + "." + milliseconds.ToString("00"), true);
				}
			}
			else if (line.StartsWith (ResourceStrings.GetCachedString(19125)))
			{
				Program program = mApp.Settings.Programs.FirstOrDefault(p => p.Number == int.Parse(line.Substring(2,1)));
	
				// Replies ending in "00" or "10" add no step.
				if (!line.EndsWith ("00") && !line.EndsWith ("10"))
				{
					Details details = new Details();
					
					// Positions 3–4 hold a step value counted against 10: 07 gives 3 seconds and
					// 12 gives -2. SaveProgram reverses this with 10 - Seconds.
					details.Seconds = -1 * (int.Parse(line.Substring (3, 2)) - 10);
					
					details.Light = (Lights) int.Parse(line.Substring (5, 1));
					details.Horn = (Horns) int.Parse(line.Substring (6, 1));
					
					// Values outside the enum ranges fall back to Off.
					if (details.Light < Lights.Off || details.Light > Lights.Green)
						details.Light = Lights.Off;
					if (details.Horn < Horns.Off || details.Horn > Horns.Both)
						details.Horn = Horns.Off;
						
					program.Details.Add (details);
				}
			}
		
			// One step per reply to the queries sent.
			ProgressBar.Value = ProgressBar.Value + 1;
			
			if (ProgressBar.Value == ProgressBar.Maximum)
			{
				SaveToStartClockButton.IsEnabled = true;
				
				LoadProgramsButton.Visibility = System.Windows.Visibility.Visible;
				ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		internal void OnLoadProgramsClick(object sender, RoutedEventArgs e)
		{
			SaveToStartClockButton.IsEnabled = false;
			
			LoadProgramsButton.Visibility = System.Windows.Visibility.Collapsed;
			ProgressBar.Visibility = System.Windows.Visibility.Visible;
			
			Clear(); // clear saved status
			
			int queries = 0;
			// Program 0 is skipped. Each other program gets 31 detail queries (00–30) plus one per
			// countdown, so two programs with ten countdowns each give 82 queries. The second
			// AddPacket argument is the reply prefix that OnProgramReceived checks.
			foreach (Program program in mApp.Settings.Programs.Where (p => p.Number > 0))
			{
				for (int i=0; i<31; i++)
				{
					mApp.Logging.AddPacket (ResourceStrings.GetCachedString(19134) + program.Number + i.ToString ("00"), ResourceStrings.GetCachedString(19125) + program.Number + i.ToString ("00"));
					queries++;
				}

				foreach (Countdown countdown in program.Countdowns)
				{
				    mApp.Logging.AddPacket(ResourceStrings.GetCachedString(19105) + program.Number + countdown.Number, ResourceStrings.GetCachedString(19149) + program.Number + countdown.Number);
				    queries++;
				}
			}
			
			ProgressBar.Value = 0;
			ProgressBar.Maximum = queries;
		}
		
		void Clear()
		{
			foreach (Program program in mApp.Settings.Programs)
			{
				program.Clear();
			}
		}
		
		void SaveToStartClockButtonClick(object sender, RoutedEventArgs e)
		{
			Program program = ProgramComboBox.SelectedItem as Program;
			
			SaveProgram (program);
		}
		
		void SaveProgram (Program program)
		{
			if (program == null)
				return;
			
			List<Packet> packets = new List<Packet>();
			
			// Up to 31 steps are sent in list order. Each step's position is carried by its
			// Seconds value, not by j; for example, Seconds 3 sends "07".
			for (int j=0; j<31; j++)
			{
				Details details = null;
				
				if (j < program.Details.Count)
					details = program.Details[j];
				
				if (details != null)
				{
					packets.Add
					(
						mApp.Logging.AddPacket
						(
							ResourceStrings.GetCachedString(19108) + program.Number + (10-details.Seconds).ToString("00") + (int)details.Light + (int)details.Horn,
							ResourceStrings.GetCachedString(19111)
						)
					);
				}
			}
			
			foreach (Countdown countdown in program.Countdowns)
			{
				// A zero interval, as read for four dashes, is sent as an empty value; otherwise
				// seconds followed by two hundredths digits, e.g. 3 s 5 hundredths becomes "305".
				string interval = countdown.Interval.TotalSeconds <= 0 ? "" : countdown.Interval.Seconds + (countdown.Interval.Milliseconds / 10).ToString("00");
				
				packets.Add
				(
					mApp.Logging.AddPacket
					(
						ResourceStrings.GetCachedString(19114) + program.Number + countdown.Number + interval,
						ResourceStrings.GetCachedString(19117)
					)
				);
			}
			
			// The collected packets run as one batch, with SaveStatusControl as the indicator and
			// the save button passed as the control list.
			mApp.Logging.RunCommandsWithIndicator
			(
				packets,
				SaveStatusControl,
				new Control[] { SaveToStartClockButton }
			);
		}
	}
}
