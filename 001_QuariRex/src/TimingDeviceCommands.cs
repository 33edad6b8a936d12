/*
 * Builds command packets for a timing device on top of PacketSender. Each command method passes a
 * command string, made from cached resource strings and formatted values, plus a second string, or
 * null, to AddPacket and returns the packet. The batch builders split address or start-time lists
 * into fixed-size transactions. RunCommandsWithIndicator watches the packet states on a background
 * task and mirrors them in a status icon and in the enabled state of controls. BuildTimeText and
 * BuildTimeTextWithCode format the current countdown state into the lines the countdown worker
 * sends and displays.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using evdaro.Communication;
using evdaro.Competition;
using System.Threading;
using QuariRex;
using QuariRex.Communication;

internal class TimingDeviceCommands : PacketSender
{
    # region fields
    /// <summary>
    /// Slots per transaction. Every batch packet is padded to this many entries.
    /// </summary>
    private const int MaxSlots = 16;
    /// <summary>
    /// Milliseconds the final icon stays visible before it is hidden.
    /// </summary>
    private const int TimeoutDialog = 2000;
    /// <summary>
    /// Start times per transaction in BuildStarttimeCommands.
    /// </summary>
    private const int MaxBibs = 8;
    #endregion fields

    #region constructors
    public TimingDeviceCommands(System.ComponentModel.ISynchronizeInvoke SynchronizationObject, StateMachineCommunicationSettings Settings, List<Program> Programs)
        : base(SynchronizationObject, Settings)
    {
        // An empty list passed in is filled with nine programs numbered 0 to 8. The list belongs
        // to the caller, so the caller sees the change.
        if (Programs.Count == 0)
        {
            for (int Bib = 0; Bib < 9; Bib++)
            {
                Program EProgram = new Program(Bib);
                Programs.Add(EProgram);
            }
        }
    }
    #endregion constructors

    #region member functions
    public Packet CreateDigitCommand(int  Seconds)
    {
        int TSeconds = Seconds;
        int TwoKomma = 0;
        // Only 0 to 9 are accepted. Any other value throws KeyNotFoundException before a packet is
        // added.
        if (TSeconds < TwoKomma || Seconds > 9)
        {
            throw new KeyNotFoundException();
        }
        return AddPacket(string.Format(ResourceStrings.GetCachedString(16737), Seconds), ResourceStrings.GetCachedString(16740));
    }

    internal Packet CreateOutputCommand(bool On)
    {
        return AddPacket(
            ResourceStrings.GetCachedString(16743) + (On ? ResourceStrings.GetCachedString(16751) : ResourceStrings.GetCachedString(16745)),
            (On ? ResourceStrings.GetCachedString(16728) : ResourceStrings.GetCachedString(16726)) + ResourceStrings.GetCachedString(16743));
    }

    internal Packet CreateTimeCommand(Time Value)
    {
        DateTime TDateTime = Value.ToDateTime();
        return AddPacket(ResourceStrings.GetCachedString(16730) + TDateTime.ToString(ResourceStrings.GetCachedString(16733)), ResourceStrings.GetCachedString(16708));
    }

    internal Packet CreateTimerResetCommand()
    {
        // Unlike the other commands, this builds its packet directly with a zero response timeout
        // and queues it through EnqueuePacket.
        PlainPacket TPacket = new PlainPacket();
        TPacket.LineToSend = ResourceStrings.GetCachedString(16711);
        TPacket.ResponseTimeout = TimeSpan.Zero;
        return EnqueuePacket(TPacket);
    }

    internal Packet CreateStopCommand()
    {
        return AddPacket(ResourceStrings.GetCachedString(16688), null);
    }

    internal Packet ReadStatus()
    {
        return AddPacket(ResourceStrings.GetCachedString(16694), null);
    }

    internal Packet ReadVersion()
    {
        return AddPacket(ResourceStrings.GetCachedString(16691), null);
    }

    internal Packet CreateSetLaneCommand(int i)
    {
        return AddPacket(string.Format(ResourceStrings.GetCachedString(16697), i), ResourceStrings.GetCachedString(19117));
    }

    internal Packet CreateSetDelayCommand(int Delay)
    {
        return AddPacket(string.Format(ResourceStrings.GetCachedString(16700), Delay), ResourceStrings.GetCachedString(16703));
    }

    internal Packet SetAddress(int address)
    {
        return AddPacket(string.Format(ResourceStrings.GetCachedString(16641), address), ResourceStrings.GetCachedString(16644));
    }

    internal Packet CreateGoCommand()
    {
        return AddPacket(ResourceStrings.GetCachedString(16714), ResourceStrings.GetCachedString(16717));
    }

    internal Packet ReadRelais()
    {
        return AddPacket(ResourceStrings.GetCachedString(16650), null);
    }

    internal Packet CreateReadSettingsCommand()
    {
        return AddPacket(ResourceStrings.GetCachedString(16647), null);
    }

    public void SendReset()
    {
        AddPacket(ResourceStrings.GetCachedString(16670), null);
    }

    public Packet CreateSetCountdownCommand(Time Countdown)
    {
        string TFormat = ResourceStrings.GetCachedString(20472);
        // Hours, minutes and seconds are each formatted with the same format and joined with no
        // separator.
        return AddPacket(ResourceStrings.GetCachedString(16664) + Countdown.Hours.ToString(TFormat) + Countdown.Minutes.ToString(TFormat) + Countdown.Seconds.ToString(TFormat), ResourceStrings.GetCachedString(16667));
    }

    internal Packet CreateSetBrightnessCommand(decimal o)
    {
        // Formats with the US culture, so the decimal separator does not depend on the machine,
        // then removes two substrings before appending the value.
        string TStart = o
            .ToString(ResourceStrings.GetCachedString(19972), evdaro.Assorted.Environment.ciUs)
            .Replace(ResourceStrings.GetCachedString(19005), "")
            .Replace(ResourceStrings.GetCachedString(16778), "");
        return AddPacket(ResourceStrings.GetCachedString(16653) + TStart, ResourceStrings.GetCachedString(17136));
    }

    internal List<Packet> BuildIntPacketCommands(List<int> Addreses)
    {
        List<Packet> TAckeptPackets = new List<Packet>();
        List<List<int>> TTransactions = new List<List<int>>();
        List<int> TTransaction = null;
        // Groups the addresses into chunks of MaxSlots. For example, 20 addresses give one group
        // of 16 and one of 4. An empty list gives no groups and no packets.
        foreach (int Address in Addreses)
        {
            if (TTransaction == null)
            {
                TTransaction = new List<int>();
                TTransactions.Add(TTransaction);
            }
            TTransaction.Add(Address);
            if (TTransaction.Count() == MaxSlots)
            {
                TTransaction = null;
            }
        }
        int i = 0;
        foreach (List<int> Transaction in TTransactions)
        {
            string TString = ResourceStrings.GetCachedString(16674);
            // The transaction index is numbered from 0 in order.
            TString += (i++).ToString(ResourceStrings.GetCachedString(20472));
            foreach (int Address in Transaction)
            {
                TString += Address.ToString(ResourceStrings.GetCachedString(16677));
            }
            // Pads short groups to MaxSlots. The group of 4 above gets 12 filler entries.
            for (int Slot = Transaction.Count(); Slot < MaxSlots; Slot++)
            {
                TString += ResourceStrings.GetCachedString(16677);
            }
            Packet TPacket = AddPacket(TString, ResourceStrings.GetCachedString(16681));
            TAckeptPackets.Add(TPacket);
        }
        return TAckeptPackets;
    }

    public List<Packet> BuildStarttimeCommands(List<Starttime> Starttimes)
    {
        List<Packet> TPackets = new List<Packet>();
        Starttime TStarttime;
        List<List<Starttime>> TTransactions = new List<List<Starttime>>();
        List<Starttime> TTransaction = null;
        // Groups start times into chunks of MaxBibs. For example, 10 start times give a group of 8
        // and a group of 2.
        foreach (Starttime _Starttime in Starttimes)
        {
            if (TTransaction == null)
            {
                TTransaction = new List<Starttime>();
                TTransactions.Add(TTransaction);
            }
            TStarttime = _Starttime;
            TTransaction.Add(TStarttime);
            if (TTransaction.Count() == MaxBibs)
            {
                TTransaction = null;
            }
        }
        int i = 0;
        foreach (List<Starttime> Transaction in TTransactions)
        {
            string TString = ResourceStrings.GetCachedString(16684) + (i++).ToString(ResourceStrings.GetCachedString(20472));
            foreach (Starttime _Starttime in Transaction)
            {
                // The start time becomes whole seconds by truncation.
                TString += ((int)(decimal)_Starttime.Time.TotalSeconds).ToString(ResourceStrings.GetCachedString(16687));
            }
            // Padding runs up to MaxSlots, not MaxBibs. The groups of 8 and 2 above get 8 and 14
            // filler entries.
            for (int Slot = Transaction.Count(); Slot < MaxSlots; Slot++)
            {
                TString += ResourceStrings.GetCachedString(16687);
            }
            Packet TPacket = AddPacket(TString, ResourceStrings.GetCachedString(16661));
            TPackets.Add(TPacket);
        }
        return TPackets;
    }

    /// <summary>
    /// Wraps one packet in a list so the same monitoring applies.
    /// </summary>
    internal void RunWithIndicator(Packet Packet, ProcessingIconControl Icon, params System.Windows.Controls.Control[] Wait)
    {
        List<Packet> TPackets = new List<Packet>();
        TPackets.Add(Packet);
        RunCommandsWithIndicator(TPackets, Icon, Wait);
    }

    internal void RunCommandsWithIndicator(List<Packet> Packets, ProcessingIconControl Icon, params System.Windows.Controls.Control[] Wait)
    {
        // The busy icon and the disabled controls are set on the calling thread before the task
        // starts, so this must be called from the UI thread.
        Icon.ShowBusyIcon();
        SetEnabled(Wait, false);
        new Task(new Action(delegate()
        {
            while (true)
            {
                // A negative acknowledgement also counts as finished, so it ends with the OK icon
                // and re-enabled controls.
                bool TAll = Packets.All(P => P.State == PacketStates.ResponseReceived_Acknowledged || P.State == PacketStates.ResponseReceived_NotAcknowledged);
                if (TAll)
                {
                    InvokeOnUi(delegate
                    {
                        Icon.ShowOkIcon();
                        SetEnabled(Wait, true);
                    });
                    break;
                }
                // The waiting check comes first, so a timed-out packet only shows as an error once
                // no packet is still waiting. If packets are in no listed state, the loop just
                // keeps polling.
                bool TAny = Packets.Any(P => P.State == PacketStates.Sent_WaitingForResponse);
                if (TAny)
                {
                    InvokeOnUi(delegate { Icon.ShowWarningIcon(); });
                }
                else if (Packets.Any(P => P.State == PacketStates.TimeoutEncounered))
                {
                    InvokeOnUi(delegate
                    {
                        Icon.ShowErrorIcon();
                        SetEnabled(Wait, true);
                    });
                    break;
                }
                Thread.Sleep(100);
            }
            // The last icon stays for TimeoutDialog milliseconds before it is hidden.
            Thread.Sleep(TimeoutDialog);
            InvokeOnUi(delegate { Icon.HideIcon(); });
        })).Start();
    }

    private static void SetEnabled(System.Windows.Controls.Control[] Controls, bool Enabled)
    {
        // An empty params array is not null and simply changes no control.
        if (Controls == null)
        {
            return;
        }
        for (int i = 0; i < Controls.Length; i++)
        {
            Controls[i].IsEnabled = Enabled;
        }
    }

    private void InvokeOnUi(Action Action)
    {
        // Runs the action through the synchronization object passed to the constructor, which
        // places the UI updates on its thread.
        synchronizationObject.Invoke(Action, new object[0]);
    }

    internal string BuildTimeText(Time Now, Time CountdownTime, PStartState StartState, THorn Horn, int Bib, bool Impuls)
    {
        // Time of day truncated to whole seconds. Below hour 10 a resource prefix is added.
        string TCountdown = Now.ToString(Precision.Seconds, true, RoundingMode.Truncated);
        if (Now.Hours < 10)
        {
            TCountdown = ResourceStrings.GetCachedString(18582) + TCountdown;
        }
        string TTime = @"0";
        // The countdown part is chosen by size: ten minutes or more, one to nine minutes, ten to
        // fifty-nine seconds, or under ten seconds. A null countdown gives a fixed resource text,
        // so the initial "0" is always replaced.
        if (CountdownTime != null)
        {
            if (CountdownTime.Minutes >= 10)
            {
                // The middle piece alternates between two resource strings with even and odd
                // seconds.
                TTime = ResourceStrings.GetCachedString(20466)
                    + (CountdownTime.Seconds % 2 == 0 ? ResourceStrings.GetCachedString(19005) : ResourceStrings.GetCachedString(20466))
                    + CountdownTime.Minutes.ToString(ResourceStrings.GetCachedString(20472));
            }
            else if (CountdownTime.Minutes >= 1)
            {
                TTime = CountdownTime.Minutes.ToString(ResourceStrings.GetCachedString(18582)) + ResourceStrings.GetCachedString(20475) + CountdownTime.Seconds.ToString(ResourceStrings.GetCachedString(20472));
            }
            else if (CountdownTime.Seconds >= 10)
            {
                TTime = ResourceStrings.GetCachedString(17139) + CountdownTime.Seconds.ToString(ResourceStrings.GetCachedString(20472));
            }
            else
            {
                TTime = ResourceStrings.GetCachedString(17142) + CountdownTime.Seconds.ToString(ResourceStrings.GetCachedString(18582));
            }
        }
        else
        {
            TTime = ResourceStrings.GetCachedString(17146);
        }
        // A bib above zero is formatted. Otherwise the field is empty, and both cases are padded
        // on the left to three characters.
        string TBib = (Bib > 0 ? Bib.ToString(ResourceStrings.GetCachedString(17151)) : @"").PadLeft(3, ' ');
        string TImpulse = Impuls ? ResourceStrings.GetCachedString(18584) : ResourceStrings.GetCachedString(18582);
        // The signal and horn enums are written as their integer values.
        return string.Format(ResourceStrings.GetCachedString(17123), TCountdown, TTime, (int)StartState, (int)Horn, TBib, TImpulse);
    }
    /// <summary>
    /// Same steps as BuildTimeText, with a different bib format and template. DoWork shows this
    /// result on the UI and sends the other.
    /// </summary>
    internal string BuildTimeTextWithCode(Time Now, Time CountdownTime, PStartState StartState, THorn Horn, int Bib, bool Impuls)
    {
        string TCountdown = Now.ToString(Precision.Seconds, true, RoundingMode.Truncated);
        if (Now.Hours < 10)
        {
            TCountdown = ResourceStrings.GetCachedString(18582) + TCountdown;
        }
        string TTime = @"0";
        if (CountdownTime != null)
        {
            if (CountdownTime.Minutes >= 10)
            {
                TTime = ResourceStrings.GetCachedString(20466)
                    + (CountdownTime.Seconds % 2 == 0 ? ResourceStrings.GetCachedString(19005) : ResourceStrings.GetCachedString(20466))
                    + CountdownTime.Minutes.ToString(ResourceStrings.GetCachedString(20472));
            }
            else if (CountdownTime.Minutes >= 1)
            {
                TTime = CountdownTime.Minutes.ToString(ResourceStrings.GetCachedString(18582)) + ResourceStrings.GetCachedString(20475) + CountdownTime.Seconds.ToString(ResourceStrings.GetCachedString(20472));
            }
            else if (CountdownTime.Seconds >= 10)
            {
                TTime = ResourceStrings.GetCachedString(17139) + CountdownTime.Seconds.ToString(ResourceStrings.GetCachedString(20472));
            }
            else
            {
                TTime = ResourceStrings.GetCachedString(17142) + CountdownTime.Seconds.ToString(ResourceStrings.GetCachedString(18582));
            }
        }
        else
        {
            TTime = ResourceStrings.GetCachedString(17146);
        }
        string TBib = (Bib > 0 ? Bib.ToString(ResourceStrings.GetCachedString(17112)) : @"").PadLeft(3, ' ');
        string TImpulse = Impuls ? ResourceStrings.GetCachedString(18584) : ResourceStrings.GetCachedString(18582);
        return String.Format(ResourceStrings.GetCachedString(17115), TCountdown, TTime, (int)StartState, (int)Horn, TBib, TImpulse);
    }
    #endregion member functions
}
