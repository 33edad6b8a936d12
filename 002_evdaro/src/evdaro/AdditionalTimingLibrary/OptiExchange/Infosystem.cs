/*
 * Publishes the current heat's result table to information displays over the communication layer,
 * by default as a UDP broadcast server. send_heat turns an OptiHeat into a HeatPacket with one
 * entry per competitor and sends it either to all clients or to one client. The last heat sent is
 * kept so that a client connecting later receives it straight away.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Tcp;
using OptiCx.Exchange.Infosystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class Infosystem : Communication.Communication
    {
        OptiExchange Parent;
        InfosystemSettings Settings;

        /// <summary>
        /// Last heat passed to send_heat; null until the first send, in which case a new connection
        /// receives nothing.
        /// </summary>
        OptiHeat LastHeat;

        public Infosystem(OptiExchange optiExchange) : base(optiExchange.Settings.Infosystem)
        {
            Parent = optiExchange;
            Settings = optiExchange.Settings.Infosystem;
            ClientConnectionStateChanged += Infosystem_ClientConnectionStateChanged;

            Connect();
        }

        private void Infosystem_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            switch (e.ConnectionState)
            {
                case enumConnectionState.Connected:
                    if (LastHeat!=null)
                    {
                        // Replays the stored heat only to the client that just connected, not to
                        // everyone.
                        send_heat(LastHeat, e.Client);
                    }
                    break;
            }
        }

        internal void send_heat(OptiHeat heat, TcpServerClient client=null)
        {
            // Stored before the packet is built so that a later connection replays this heat.
            LastHeat=heat;
            var packet = new HeatPacket();

            packet.MeetName=heat.MeetingName;
            packet.SessionName=heat.SessionName;
            packet.EventName = heat.EventName;
            packet.HeatName = heat.HeatName;

            foreach(var competitor in heat.Competitors)
            {
                var entry = new ResultsEntry();

                entry.Rank = competitor.RankString;
                entry.Bib = competitor.BibString;
                entry.Name = competitor.Name;
                entry.Nation = competitor.Nation;

                // The result is sent as its display string, not as a numeric time.
                entry.Time=competitor.ResultString;

                packet.Results.Add(entry);
            }

            if(client!=null) client.Send(packet);
            else Send(packet);
        }
    }

    [Serializable]
    public class InfosystemSettings : CommunicationSettings
    {
        public InfosystemSettings()
        {
            Enabled = false;
            SerializationMode = StreamSerializationModes.Binary;

            Layer = enumLayer.BroadcastServer;

            BroadcastServerSettings.BroadcastUdpHost = "255.255.255.255";
            BroadcastServerSettings.BroadcastUdpPort = 11582;
            BroadcastServerSettings.LocalPort = 11583;
        }

        public override string ToString()
        {
            List<string> list = new List<string>();

            list.Add(Enabled ? Localization.Strings.On : Localization.Strings.Off);
            // Example: when enabled this gives On followed by the base description, and when
            // disabled just Off.
            if (Enabled) list.Add(base.ToString());

            return string.Join(", ", list);
        }
    }
}
