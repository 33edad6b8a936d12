using evdaro.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

/// <summary>
/// The exchange port: remote commands, one comma-separated line each, for the start clock and the
/// software countdown. Bib numbers are collected at a running position and sent as the start list.
/// </summary>
class DeviceCommunication: evdaro.Communication.Communication
{
	private TimingDeviceCommands clock;
	private CountdownController session;
	private List<int> bibs = new List<int>();
	private int bibPosIndex;

	public DeviceCommunication(System.ComponentModel.ISynchronizeInvoke synchronizationObject, CommunicationSettings settings, TimingDeviceCommands clock, CountdownController session)
        : base(synchronizationObject, settings)
    {
		this.clock = clock;
		this.session = session;
		
		LineReceived += OnLineReceived;
    }

	/// <summary>
	/// The bib goes to the current position, which then moves on.
	/// </summary>
	internal void ReceivedBibNumber(int bib)
	{
		while (bibs.Count <= bibPosIndex)
			bibs.Add(0);
		bibs[bibPosIndex++] = bib;
	}

	internal void ResetBibPosIndex()
	{
		bibPosIndex = 0;
	}

	/// <summary>
	/// Empty start positions, sent as bib 0.
	/// </summary>
	internal void ReceivedBlankCommand(int count)
	{
		for (int i = 0; i < count; i++)
			ReceivedBibNumber(0);
	}

	/// <summary>
	/// Sends the collected bibs to the clock as its start list.
	/// </summary>
	internal void ReceivedBibNbrsCommand()
	{
		clock.BuildIntPacketCommands(bibs.ToList());
	}

	/// <summary>
	/// The next start: the software countdown counts the seconds down for the bib.
	/// </summary>
	internal void ReceivedDistance(int seconds, int bib)
	{
		session.UpdateCountdownTarget(seconds, bib);
	}

	/// <summary>
	/// The minimum times, in seconds from the first start, go to the clock as start times.
	/// </summary>
	internal void ReceivedMinimumTimesCommand(List<int> seconds)
	{
		clock.BuildStarttimeCommands(seconds.Select(s => new QuariRex.Starttime { Time = evdaro.Competition.Time.FromSeconds(s) }).ToList());
	}

    private void OnLineReceived(object sender, LineReceivedEventArgs e)
    {
		// Fields are split on every comma with empty entries kept, so field positions stay fixed
		// even when a value is blank.
		string[] donnees = e.Line.Split(new string[] { "," }, StringSplitOptions.None);
		string cde = donnees[0];

		if (cde == ResourceStrings.GetCachedString(16773))
		{
			// A command with no argument is dropped without notice.
			if (donnees.Length < 2)
				return;
			this.clock.AddPacket(donnees[1]);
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
				this.ReceivedBibNumber(value);
			}
		}
		else if (cde == ResourceStrings.GetCachedString(16848))
		{
			this.ResetBibPosIndex();
		}
		else if (cde == ResourceStrings.GetCachedString(16838))
		{
			this.ReceivedBibNbrsCommand();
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

			this.ReceivedDistance(value1, value2);
		}
		else if (cde == ResourceStrings.GetCachedString(16828))
		{
			Int32 value1;
			if (donnees.Length < 2)
				return;
			string s1_tirexternref = donnees[1];
			if (!Int32.TryParse(s1_tirexternref, out value1))
				return;

			this.ReceivedBlankCommand(value1);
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
				this.ReceivedMinimumTimesCommand(values);
			}
			catch(Exception)
			{
			}
		}
    }
}
