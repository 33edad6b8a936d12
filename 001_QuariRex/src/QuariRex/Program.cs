/*
 * Defines the serializable configuration data: numbered programs that each hold countdown slots
 * and a list of light and horn steps. The Settings class stores the start clock and exchange
 * ports, window position, program list and software countdown settings. Program and Countdown
 * build their display names from their numbers, and Program.Clear resets read data before a
 * reload.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using evdaro.Competition;

namespace QuariRex
{
	[Serializable()]
	public class Program
	{
		public int Number { get; set; }
		public ObservableCollection<Countdown> Countdowns { get; set; }
		public ObservableCollection<Details> Details { get; set; }
		
		/// <summary>
		/// Leaves Countdowns and Details null; Clear and loops over them need the numbered
		/// constructor or filled properties.
		/// </summary>
		public Program () {}
		
		public Program (int number) 
		{
			Number = number;
			Countdowns = new ObservableCollection<Countdown>();
			// Only programs numbered above zero get ten countdowns, numbered 0–9; program 0 keeps
			// an empty list.
			if (Number > 0)
			{
				for (int i=0; i<10; i++)
				{
					Countdowns.Add(new Countdown() { Number = i } );				
				}
			}
			
			Details = new ObservableCollection<Details>();	
		}

		public string Name
		{	
			// For example, number 3 gives "P3 (…)" with the localized text for the key
			// "Program3Help".
			get { return "P" + Number + " ("+HelpText+")"; }
		}
		
		public string HelpText
		{
			get { return AppLocalization.Localize (string.Format ("Program{0}Help", Number)); }
		}

		public override string ToString()
		{
			return Name;
		}
		
		internal void Clear()
		{
			Details.Clear();
			
			foreach (Countdown countdown in Countdowns)
			{
				countdown.Interval = new Time();	
			}
		}
	}

	
	[Serializable()]
	public class Countdown
	{
		public int Number { get; set; }
		
		public Time Interval { get; set; } = new Time();
		
		public string Name
		{	
			get { return "CD" + Number; }
		}
		
		public Countdown () {}

		public override string ToString()
		{
			// For example, countdown 2 with 1 minute 5 seconds gives "CD2 1:05".
			return Name + " " + Interval.Minutes + ":" + Interval.Seconds.ToString ("00");
		}		
	}	
	
	public class Details
	{
		public int Seconds { get; set; }
		public Lights Light { get; set; }
		public Horns Horn { get; set; }
		
		public override string ToString()
		{
			return Seconds.ToString();
		}
	}
	

    [Serializable ()]
	public class Settings : evdaro.Settings.XMLSettings
	{
		public string Language { get; set; }
		public QuariRex.Communication.StateMachineCommunicationSettings StartClockPort { get; set; }
		/// <summary>
		/// The exchange port defaults to a TCP server on port 9101.
		/// </summary>
		public evdaro.Communication.CommunicationSettings ExchangePort { get; set; } = evdaro.Communication.CommunicationSettings.CreateTcpServer(9101, false);
		public evdaro.Settings.WindowPositionSettings WindowPosition { get; set; }
		public List<Program> Programs { get; set; }
		public QuariRex.Communication.SoftwareCountdownSettings SoftwareCountdown { get; set; }
		
		public Settings ()
		{
			StartClockPort = new QuariRex.Communication.StateMachineCommunicationSettings();
			
			// The start clock is reached over serial at 2400 baud, with a one-second default
			// timeout.
			StartClockPort.Layer = evdaro.Communication.CommunicationSettings.enumLayer.Serial;
			
			StartClockPort.SerialSettings.Baudrate = 2400;
			StartClockPort.DefaultTimeout = Time.FromSeconds (1);
			
			WindowPosition = new evdaro.Settings.WindowPositionSettings();
			
			Programs = new List<Program>();
			
			SoftwareCountdown = new QuariRex.Communication.SoftwareCountdownSettings();
		}
	}	
}
