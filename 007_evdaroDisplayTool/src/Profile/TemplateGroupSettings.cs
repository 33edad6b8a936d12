/*
 * Bindable settings for a template group: name, three-state Enabled, inactivity timeout and
 * display templates. The name, Enabled and timeout setters also raise a change for Description,
 * which combines the name with the timeout. InactivityTimeoutApplies checks a display group and
 * sets Enabled to null when the timeout has elapsed, or to false otherwise.
 */
using evdaro.Application;
using evdaro.Display.Wpf;
using evdaro.Settings;
using System;
using System.ComponentModel;
using System.Linq;

namespace evdaro.DisplayTool.Profile
{
	[Serializable]
	[TypeConverter( typeof( ExpandableConverter<TemplateGroupSettings> ) )]
	public class TemplateGroupSettings : BindableBase
	{
		private string name;
		public string Name
		{
			get { return name; }
			set
			{
				name = value;
				OnPropertyChanged( "Name" );
				OnPropertyChanged( "Description" );
			}
		}

		private bool? enabled;
		public bool? Enabled
		{
			get { return enabled; }
			set
			{
				enabled = value;
				OnPropertyChanged( "Enabled" );
				OnPropertyChanged( "Description" );
			}
		}

		private Competition.Time inactivityTimeout = new Competition.Time();
		public Competition.Time InactivityTimeout
		{
			get
			{
				return inactivityTimeout;
			}
			set
			{
				inactivityTimeout = value;
				OnPropertyChanged( "InactivityTimeout" );
				OnPropertyChanged( "Description" );
			}
		}

		public DisplayTemplateSettings[] DisplayTemplates { get; set; }

		public TemplateGroupSettings()
		{
			DisplayTemplates = new DisplayTemplateSettings[] { };
		}

		public override string ToString()
		{
			return Description + ", " + DisplayTemplates.Length + " display templates";
		}

		public string Description
		{
			get
			{
				// A timeout Value of 0 gives the bare name, and a positive value appends the
				// labeled duration in parentheses.
				return Name + ( InactivityTimeout.Value > 0 ? " (" + InactivityTimeout.ToHoursMinutesSecondsLabeled() + " timeout)" : "" );
			}
		}

		internal bool InactivityTimeoutApplies( DisplayGroup displayGroup )
		{
			if( InactivityTimeout.Value > 0 )
			{
				// Only templates whose Enabled has a value are checked, and all of them must be
				// false. If no template has a value, All returns true.
				if( displayGroup.Settings.Templates.Where( t => t.Enabled.HasValue ).All( t => !t.Enabled.Value ) )
				{
					// With a 30 s timeout and the last line received 45 s ago, 45 >= 30, so
					// Enabled becomes null and true is returned.
					if( DateTime.Now.Subtract( displayGroup.lastTimeLineReceived ).TotalSeconds >= (double)InactivityTimeout.TotalSeconds )
					{
						Enabled = null;
						return true;
					}
				}
			}
			// Any unmet condition sets Enabled to false.
			Enabled = false;
			return false;
		}
	}
}
