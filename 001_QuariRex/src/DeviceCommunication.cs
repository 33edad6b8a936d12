using evdaro.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

class DeviceCommunication: evdaro.Communication.Communication
{
	private QuariRex.App app;

	public DeviceCommunication()
        : base(
            (System.ComponentModel.ISynchronizeInvoke)(Application.Current as QuariRex.App),
            (Application.Current as QuariRex.App).Settings.Port
            )
    {
		this.app = Application.Current as QuariRex.App;
		
		LineReceivedEventHandler += OnLineReceived;
    }

    private void OnLineReceived(object e, LineReceivedEventArgs a)
    {
		// Fields are split on every comma with empty entries kept, so field positions stay fixed
		// even when a value is blank.
		string[] donnees = a.Contenu.Split(new string[] { "," }, StringSplitOptions.None);
		string cde = donnees[0];

		if (cde == ResourceStrings.GetCachedString(16773))
		{
			// A command with no argument is dropped without notice.
			if (donnees.Length < 2)
				return;
			this.app.Port.SendCommand(donnees[1]);
		}
		else if (cde == ResourceStrings.GetCachedString(16396))
		{
			Int32 value;
			if (donnees.Length < 2)
				return;
			string s_tirexternref = donnees[1];
			// A bib that is not an integer is ignored and nothing reaches the clock.
			if (Int32.TryParse(s_tirexternref, out value))
			{
				this.app.Port.ReceivedBibNumber(value);
			}
		}
		else if (cde == ResourceStrings.GetCachedString(16848))
		{
			this.app.Exchange.ResetBibPosIndex();
		}
		else if (cde == ResourceStrings.GetCachedString(16838))
		{
			this.app.Exchange.ReceivedBibNbrsCommand();
		}
		else if (cde == ResourceStrings.GetCachedString(16889))
		{
			Int32 value1;
			Int32 value2;
			// Both integers must parse; if either fails, the whole line is dropped.
			if (donnees.Length < 3)
				return;
			string s1_tirexternref = donnees[1];
			if (!Int32.TryParse(s1_tirexternref, out value1))
				return;
			string s2_tirexternref = donnees[2];
			if (!Int32.TryParse(s2_tirexternref, out value2))
				return;

			this.app.Exchange.ReceivedDistance(value1, value2);
		}
		else if (cde == ResourceStrings.GetCachedString(16828))
		{
			Int32 value1;
			if (donnees.Length < 2)
				return;
			string s1_tirexternref = donnees[1];
			if (!Int32.TryParse(s1_tirexternref, out value1))
				return;

			this.app.Exchange.ReceivedBlankCommand(value1);
		}
		else if (cde == ResourceStrings.GetCachedString(16789))
		{
			if (donnees.Length < 2)
				return;
			try
			{
				// A single bad value throws, and the catch drops the whole list, so the port
				// receives nothing rather than a partial list.
				List<Int32> values = donnees[1].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).Select(s => Int32.Parse(s)).ToList<Int32>();
				this.app.Port.ReceivedMinimumTimesCommand(values);
			}
			catch(Exception)
			{
			}
		}
    }
}
