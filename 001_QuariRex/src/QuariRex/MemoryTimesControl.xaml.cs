/*
 * Collects memory-time lines from the start clock's incoming line stream into a grid and exports
 * them to an Excel workbook. On load it subscribes to the Logging LineReceived event and binds the
 * collection to the grid. The read button clears the list, sends a read-settings command and
 * starts a background task. That task polls until no line has arrived for more than two seconds,
 * then restores the buttons on the UI thread. mLastMemoryTimeReceived is shared between the line
 * handler and that polling task.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using evdaro.Competition;
using evdaro.Communication;
using C1.WPF.Excel;
using Microsoft.Win32;

namespace QuariRex
{
	public partial class MemoryTimesControl : UserControl
	{
		/// <summary>
		/// Set on load; if the current application is not an App it stays null and no handler is
		/// attached.
		/// </summary>
		App mApp;
		ObservableCollection<MemoryTime> mMemoryTimes = new ObservableCollection<MemoryTime>();
		/// <summary>
		/// Time of the last accepted line. The polling task ends once this is more than 2 s old, so
		/// resetting it to MinValue ends the poll at its next check.
		/// </summary>
		DateTime mLastMemoryTimeReceived = DateTime.MinValue;
		
		public MemoryTimesControl()
		{
			InitializeComponent();
		}
		
		void UserControlLoaded(object sender, EventArgs e)
		{
			mApp = System.Windows.Application.Current as App;
			
			if (mApp == null)
				return;
				
			mApp.Logging.LineReceived += new EventHandler<LineReceivedEventArgs>(OnCommandReceived);	
		
			MemoryTimesDataGrid.ItemsSource = mMemoryTimes;
		}
		
		void OnCommandReceived(object sender, LineReceivedEventArgs e)
		{
			// A line equal to this resource text is treated as a failure: a message box is shown
			// and the timestamp is reset so the poll stops.
			if (e.Line == ResourceStrings.GetCachedString(18480))
			{
				MessageBox.Show(ResourceStrings.GetCachedString(18488), ResourceStrings.GetCachedString(19738), MessageBoxButton.OK, MessageBoxImage.Hand);
				
				mLastMemoryTimeReceived = DateTime.MinValue;
				return;
			}
			
			// Any other line counts only if it carries the memory-time prefix; it is parsed,
			// added, and refreshes the timestamp that keeps the poll running.
			if (!e.Line.StartsWith(ResourceStrings.GetCachedString(18432)))
				return;
			
			mMemoryTimes.Add(new MemoryTime(e.Line));
	
			mLastMemoryTimeReceived = DateTime.Now;
		}
		
		void ReadMemoryButtonClick(object sender, RoutedEventArgs e)
		{
			ProgressBar.Visibility = System.Windows.Visibility.Visible; // could take long
			ReadMemoryButton.Visibility = System.Windows.Visibility.Collapsed;

			mMemoryTimes.Clear();
			
			// Set before sending so the poll waits about 2 s for the first reply instead of
			// stopping at once on MinValue.
			mLastMemoryTimeReceived = DateTime.Now;
			
			// The code names no command of its own for the memory; the clock is asked for its
			// settings.
			mApp.Logging.CreateReadSettingsCommand();
			
			// Checks every 500 ms and ends on the first check more than 2 s after the last line.
			// With the last line at 10.0 s, a check at 12.0 s is not "> 2", so the task ends at
			// about 12.5 s.
			new System.Threading.Tasks.Task (
				delegate
				{		
					while (true)
					{
						DateTime now = DateTime.Now;
						
						if ((now - mLastMemoryTimeReceived).TotalSeconds > 2) // last time receiced more than 2s ago -> assume all received
						{
							// UI elements may only be changed on the dispatcher thread; Invoke
							// runs this there and blocks the task until it is done.
							Dispatcher.Invoke (
								new Action(
									// In main thread
									delegate
									{
										ReadMemoryButton.Visibility = System.Windows.Visibility.Visible;
										SaveMemoryTimesButton.IsEnabled = true;
										
										ProgressBar.Visibility = System.Windows.Visibility.Collapsed;
									}
								)
							);
							
							return;
						}
						else
						{
							System.Threading.Thread.Sleep(500);
						}
					}   
				}
			).Start();
		}
		
		void SaveMemoryTimesButtonClick(object sender, RoutedEventArgs e)
		{
			SaveFileDialog SaveDialog = new SaveFileDialog();
			
			SaveDialog.Filter = ResourceStrings.GetCachedString(18435);
			
			// Nothing is written if the dialog is cancelled.
			if (SaveDialog.ShowDialog() == true)
			{
				C1XLBook newBook = new C1XLBook();
				
				XLSheet newSheet = newBook.Sheets[0];
				
				int row = 0;
				
				// One sheet row per memory time: bib, start time text, difference text, one
				// skipped column, then the start time and the difference as time-typed cells.
				foreach (MemoryTime memoryTime in mMemoryTimes)
				{
					int column = 0;
					
					newSheet[row, column++].Value = memoryTime.Bib;
					newSheet[row, column++].Value = memoryTime.Starttime.ToString();
					newSheet[row, column++].Value = memoryTime.Difference.ToString(Precision.Milliseconds);
					
					column++; // no value -> just skip

					newSheet[row, column++].Value = memoryTime.Starttime.ToDateTime();
					newSheet[row, column].Value = memoryTime.Difference.ToDateTime();
					
					row++;
				}
				
				newBook.Save(SaveDialog.FileName);
			}
		}
		
		void SoftwareCountdownButtonClick(object sender, RoutedEventArgs e)
		{
			mApp.Session.ResetCountdown();
		}
	}
	
	public class MemoryTime
	{
		string mBib;
		Time mStarttime, mDifference;
		
		/// <summary>
		/// Parses a fixed-width line: bib from characters 2–5 (trimmed), start time from 10–21 and
		/// difference from 25–31. A shorter line makes Substring throw.
		/// </summary>
		public MemoryTime(string line)
		{
			Bib = line.Substring (2, 4).Trim();
			
			Starttime = new Time (line.Substring (10, 12), true);
			Difference = new Time(line.Substring (25, 7), false);
		}
		
		public string Bib { get { return mBib; } set { mBib = value; } }
		public Time Starttime { get { return mStarttime; } set { mStarttime = value; } }
		public Time Difference { get { return mDifference; } set { mDifference = value; } }
	}
		
}
