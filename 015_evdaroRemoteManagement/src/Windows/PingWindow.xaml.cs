using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Threading;

namespace evdaro.RemoteManagement.Windows
{
	/// <summary>
	/// Interaction logic for PingWindow.xaml
	/// </summary>
	public partial class PingWindow : Window
	{
		Ping ping = new Ping();
		string host = "";
		public ObservableCollection<PingReply> replies = new ObservableCollection<PingReply>();
		Thread pingThread;

		public PingWindow()
		{
			InitializeComponent();
			HistoryItemsControl.ItemsSource = replies;
		}

		public PingWindow(string host, string information = "")
			:this()
		{
			this.host = host;
			HostTextBox.Text = host;
			HostInfoTextBlock.Text = information;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Title = "Ping " + host;
			pingThread = new Thread(OnPingThread);
			pingThread.IsBackground = true;
			pingThread.Priority = ThreadPriority.Lowest;
			pingThread.Start();
		}

		/// <summary>
		/// Pings once a second until the thread is aborted; other failures are skipped so the loop
		/// keeps running.
		/// </summary>
		private void OnPingThread()
		{
			while (true)
			{
				try
				{
					// Statistics are taken from the earlier replies, before this reply is added to
					// the list.
					PingReply reply = new PingReply(ping.Send(host, (System.Windows.Application.Current as App).Settings.PingTimeout), replies);

					// The collection is bound to the list box, so it is changed only on the UI
					// thread.
					this.Dispatcher.Invoke(() =>
					{
						replies.Insert(0, reply);
						ReplyInfoTextBlock.DataContext = reply;
					});
				}
				catch (ThreadAbortException)
				{
					break;
				}
				catch (Exception)
				{
					// Do not report -> huge amount of error calls
				}
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Stops the ping loop when the window goes away; the thread is a background thread, so it
		/// also ends with the application.
		/// </summary>
		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			pingThread.Abort();
		}

		/// <summary>
		/// A new host starts a new history, so statistics do not mix hosts.
		/// </summary>
		private void HostTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			HostInfoTextBlock.Text = "";
			host = HostTextBox.Text;
			Title = "Ping " + host;
			replies.Clear();
		}

		private void ReplyInfoTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
		{
			replies.Clear();
		}
	}

	/// <summary>
	/// One ping result, plus counts computed over the replies before it.
	/// </summary>
	public class PingReply
	{
		public DateTime Timestamp { get; set; }
		public System.Net.NetworkInformation.PingReply Reply { get; set; }
		public int TotalSent { get; set; }
		public int TotalSuccess { get; set; }		
		public int PercentageSuccess { get; set; }		
		public long AverageRTT { get; set; }

		public PingReply(System.Net.NetworkInformation.PingReply reply, IList<PingReply> replies = null)
		{
			this.Reply = reply;
			Timestamp = DateTime.Now;

			// Statistics
			if (replies != null)
			{
				TotalSent = replies.Count();
				TotalSuccess = replies.Where(p => p.IsSuccess == true).Count();
				// Truncated to a whole percent, e.g. 2 successes of 3 sent gives 66.
				PercentageSuccess = TotalSent > 0 ? (int)((float)TotalSuccess / (float)TotalSent * 100.0f) : 0;
				AverageRTT = TotalSuccess > 0 ? (long)replies.Where(p => p.IsSuccess).Average(p => p.Reply.RoundtripTime) : 0;
			}
		}

		public string TimestampString { get { return this.Timestamp.ToString("HH:mm:ss"); } }
		public string InfoString { get { return IsSuccess ? SuccessString : FailureString; } }
		public bool IsSuccess { get { return Reply.Status == System.Net.NetworkInformation.IPStatus.Success; } }
		public string SuccessString { get { return IsSuccess ? Reply.RoundtripTime.ToString() + "ms" : ""; } }
		public string FailureString { get { return IsSuccess ? "" : Reply.Status.ToString(); } }
		public string AllRepliesInfoString 
		{ 
			get 
			{ 
				return TotalSent.ToString() + 
					" sent, " + 
					TotalSuccess.ToString() + 
					" success, " + 
					PercentageSuccess.ToString() + 
					"% success, " + 
					AverageRTT.ToString() + 
					"ms avg.";
			} 
		}
	}
}
