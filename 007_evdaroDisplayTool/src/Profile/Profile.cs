/*
 * Loads a profile from an XML settings file and builds its RTNM inputs, communication ports and
 * display groups from it, with every display group receiving the whole Ports array. Load is the
 * only caller of Initialize and sets the sleep duration and synchronization object before
 * Initialize hands them on. A background thread checks once a second whether any RTNM received
 * bytes within the idle timeout. If none did, or forwarding is off, it lays out the idle text
 * through the shared MultipleRtnms and copies each layout's last sent lines into the matching
 * Rtnm's DisplayString. Close saves the settings and then shuts groups and ports.
 */
using evdaro.Communication;
using evdaro.Display.Rtnm;
using evdaro.Settings;
using evdaro.Wpf;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace evdaro.DisplayTool.Profile
{
	public class Profile
	{
		public ProfileSettings Settings { get; set; }

		public DisplayGroup[] DisplayGroups { get; set; }

		public evdaro.Communication.Communication[] Ports { get; set; }
		public Rtnm[] Rtnms { get; set; }
		MultipleRtnms multipleRtnms;
		/// <summary>
		/// The program settings' template sleep duration, read by the display groups' template
		/// threads on each pass.
		/// </summary>
		Func<Competition.Time> templateSleepDuration;
		/// <summary>
		/// Where the ports raise their events (the window's dispatcher).
		/// </summary>
		ISynchronizeInvoke synchronizationObject;

		internal static Profile Load( string filename, Func<Competition.Time> templateSleepDuration, ISynchronizeInvoke synchronizationObject )
		{
			Profile profile = new Profile();
			profile.Settings = XMLSettings.LoadFromFile<ProfileSettings>( filename );
			profile.templateSleepDuration = templateSleepDuration;
			profile.synchronizationObject = synchronizationObject;
			// Initialize reads templateSleepDuration and synchronizationObject, so both must be
			// assigned before this call.
			profile.Initialize();
			return profile;
		}

		private void Initialize()
		{
			// Each Rtnm keeps a reference to this profile so it can read RtnmForward when bytes
			// arrive.
			Rtnms = new Rtnm[this.Settings.Rtnms.Length];
			for( int i = 0; i < Rtnms.Length; i++ )
			{
				Rtnms[i] = new Rtnm( this.Settings.Rtnms[i], this );
			}

			// Ports are built before display groups because each DisplayGroup is given the
			// finished Ports array.
			Ports = new evdaro.Communication.Communication[this.Settings.Ports.Length];
			for( int i = 0; i < this.Settings.Ports.Length; i++ )
			{
				Ports[i] = new evdaro.Communication.Communication( synchronizationObject, this.Settings.Ports[i] );
			}
			DisplayGroups = new DisplayGroup[this.Settings.DisplayGroups.Length];
			for( int i = 0; i < this.Settings.DisplayGroups.Length; i++ )
			{
				DisplayGroups[i] = new DisplayGroup( this.Settings.DisplayGroups[i], Ports, templateSleepDuration );
			}

			try
			{
				// The combined layout takes every RTNM's output settings and inputs, sized by the
				// largest input row and column. Any exception, such as Max on an empty Rtnms
				// array, is swallowed and leaves multipleRtnms null.
				multipleRtnms = new MultipleRtnms( this.Settings.Rtnms.Select( r => r.PortOut ).ToArray(), this.Settings.Rtnms.Max( r => r.PortIn.Row ), this.Settings.Rtnms.Max( r => r.PortIn.Column ), 3, 16, this.Settings.Rtnms.Select( r => r.PortIn ).ToArray() );
			}
			catch( Exception )
			{
			}

			// A background thread does not keep the process alive after the window closes.
			Thread menuThread = new Thread( OnRtnmIdleThread ) { IsBackground = true, Name = " template thread" };
			menuThread.Start();
		}

		private void OnRtnmIdleThread()
		{
			while( true )
			{
				try
				{
					bool idle = true;
					// With forwarding off, idle stays true, so the idle text is shown on every
					// pass whatever traffic arrives.
					if( this.Settings.RtnmForward )
					{
						// With RtnmIdleTimeout 10, bytes received 4 s ago give 4 < 10 and clear
						// idle. Bytes received 12 s ago leave idle set.
						DateTime now = DateTime.Now;
						// Rtnms.Max over an empty array throws; the catch below swallows that and
						// the loop keeps running without ever showing the idle text.
						if( now.Subtract( Rtnms.Max( r => r.lastTimeBytesReceived ) ).TotalSeconds < this.Settings.RtnmIdleTimeout )
						{
							idle = false;
						}
					}

					if( idle )
						ShowIdleTemplate();
				}
				catch( ThreadAbortException )
				{
					// An abort ends the loop. Any other exception is ignored and the loop tries
					// again after the pause.
					break;
				}
				catch( Exception )
				{
				}

				// Checking once per second also refreshes any clock in the idle text each second.
				Thread.Sleep( 1000 );
			}
		}

		private void ShowIdleTemplate()
		{
			// Each literal "HH:mm:ss" becomes the current time before splitting at newlines or
			// '|'. For example, "Ready|HH:mm:ss" gives the lines "Ready" and "14:03:27".
			string[] lines = this.Settings.RtnmIdleText.Replace( "HH:mm:ss", DateTime.Now.ToString( "HH:mm:ss" ) ).Split( new string[] { Environment.NewLine, "|" }, StringSplitOptions.None );

			multipleRtnms.RtnmLines( lines );

			// Entries are paired by index, and both arrays were built from Settings.Rtnms in the
			// same order.
			int i = 0;
			foreach( Rtnm port in Rtnms )
			{
				port.DisplayString = string.Join( Environment.NewLine, multipleRtnms.rtnms[i].LastSentLines );
				i++;
			}
		}

		/// <summary>
		/// RTNM inputs are connected before the general ports.
		/// </summary>
		internal void Connect()
		{
			foreach( Rtnm port in Rtnms )
				port.Connect();
			foreach( evdaro.Communication.Communication port in Ports )
				port.Connect();
		}

		internal void Close()
		{
			// Settings are saved before anything is closed or disconnected.
			this.Settings.Save();

			foreach( DisplayGroup group in DisplayGroups )
				group.Close();
			foreach( evdaro.Communication.Communication port in Ports )
				port.Disconnect();
			foreach( Rtnm port in Rtnms )
				port.Disconnect();
		}
	}

	/// <summary>
	/// Constructor defaults give a new profile empty arrays, forwarding on, a 10 s idle timeout and
	/// empty idle text.
	/// </summary>
	public class ProfileSettings : XMLSettings
	{
		public CommunicationSettings[] Ports { get; set; }
		public DisplayGroupSettings[] DisplayGroups { get; set; }
		public RtnmInOutDisplaySettings[] Rtnms { get; set; }
		public int RtnmBrightness { get; set; }
		public int RtnmIdleTimeout { get; set; }
		public string RtnmIdleText { get; set; }

		public ProfileSettings()
		{
			Ports = new CommunicationSettings[] { };
			DisplayGroups = new DisplayGroupSettings[] { };
			Rtnms = new RtnmInOutDisplaySettings[] { };
			RtnmBrightness = 50;
			RtnmIdleTimeout = 10;
			RtnmIdleText = "";
			RtnmForward = true;
		}

		public bool RtnmForward { get; set; }
	}

	/// <summary>
	/// Receives RTNM bytes on its input port, turns them into text rows for DisplayString, and
	/// forwards the raw bytes to PortOut.
	/// </summary>
	public class Rtnm : evdaro.Communication.Communication, INotifyPropertyChanged
	{
		public RtnmInOutDisplaySettings Settings { get; set; }
		private readonly Profile profile;
		private string[] rows;
		private string displayString;
		/// <summary>
		/// MinValue until the first bytes arrive, so an RTNM that has received nothing always
		/// counts as idle.
		/// </summary>
		internal DateTime lastTimeBytesReceived = DateTime.MinValue;

		public Rtnm( RtnmInOutDisplaySettings settings, Profile profile ) : base( settings.PortIn )
		{
			this.Settings = settings;
			this.profile = profile;
			this.PortOut = new Display.Rtnm.Rtnm( settings.PortOut );
		}

		protected override void OnBytesReceived( object sender, BytesReceivedEventArgs e )
		{
			lastTimeBytesReceived = DateTime.Now;
			string s = Encoding.ASCII.GetString( e.Bytes );


			// A leading "JW" is removed before the text is cleaned.
			if( s.StartsWith( "JW" ) ) s = s.Substring( 2 );

			// NULs and the first marker are dropped, while the two later markers become row
			// breaks.
			s = s.Replace( "\0", "" );
			s = s.Replace( "$X000$Y000$F00", "" );

			s = s.Replace( "$X000$Y008$F00", "\r\n" );
			s = s.Replace( "$X000$Y016$F00", "\r\n" );

			if( s.Contains( "\r\n" ) )
			{
				rows = s.Split( new string[] { "\r\n" }, StringSplitOptions.None );
			}
			else
			{
				s = s.Replace( "\r", "" );

				// Without explicit breaks, the text is cut into rows of Columns characters. For
				// example, 20 characters with 16 columns give Ceiling(1.25) = 2 rows, of 16 and 4
				// characters.
				rows = new string[(int)Math.Ceiling( s.Length / (double)this.Settings.Columns )];
				for( int i = 0; i < rows.Length; i++ )
				{
					int startIndex = i * this.Settings.Columns;
					int stopIndex = Math.Min( startIndex + this.Settings.Columns, s.Length );
					rows[i] = s.Substring( startIndex, stopIndex - startIndex );
				}
			}

			// RtnmForward is read from the profile this RTNM belongs to.
			if( profile.Settings.RtnmForward )
				DisplayString = string.Join( Environment.NewLine, rows );

			// The base handler runs after DisplayString is updated.
			base.OnBytesReceived( sender, e );

			// The original received bytes are forwarded, not the cleaned text, and only when the
			// output port is enabled and forwarding is on.
			if( PortOut.Port.Settings.Enabled && profile.Settings.RtnmForward )
				PortOut.Port.SendBytes( e.Bytes );
		}

		public string DisplayString
		{
			get
			{
				return displayString;
			}
			set
			{
				displayString = value;
				OnPropertyChanged( "DisplayString" );
			}
		}

		public Display.Rtnm.Rtnm PortOut { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}

	/// <summary>
	/// Settings for one RTNM's input and output pair. The output starts disabled, so nothing is
	/// forwarded until it is enabled.
	/// </summary>
	public class RtnmInOutDisplaySettings
	{
		public int Columns { get; set; }
		public Display.Rtnm.RtnmSettings PortIn { get; set; }
		public Display.Rtnm.RtnmSettings PortOut { get; set; }
		public int IdleTimeout { get; set; }
		public string IdleTemplate { get; set; }

		public RtnmInOutDisplaySettings()
		{
			Columns = 16;
			PortIn = new Display.Rtnm.RtnmSettings();
			PortOut = new Display.Rtnm.RtnmSettings();
			this.PortOut.Enabled = false;
			IdleTemplate = "";
			IdleTimeout = 10;
		}
	}
}
