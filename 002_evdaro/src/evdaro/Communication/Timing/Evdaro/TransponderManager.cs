/*
 * Parses semicolon-separated lines from the transponder manager into passing or channel events,
 * choosing by the first field, and supplies TCP client settings for that source. Both record types
 * need at least five fields: channel, bib, time and a numeric code, at positions 1 to 4.
 */
using System;
using evdaro.Communication.Serial;
using System.Xml.Serialization;
using evdaro.Competition;


namespace evdaro.Communication.Timing.Evdaro
{
    public static class TransponderManager
    {
        /// <summary>
        /// The declared order fixes the numbers 0 to 5 that field 4 of a Passing line carries, so
        /// reordering the members changes how incoming codes are read.
        /// </summary>
        public enum enumPassingType
        {
            New, DecoderRetransmission, Totzeit, ManualRetransmission, Manual, NotLastContact
        }

        public static bool ParseLine(TimingEvents timing, string line)
        {
            string[] line1 = line.Split(new string[] { ";" }, StringSplitOptions.None);
            if (line1.Length < 2) { return false; }
            string check = line1[0];
            switch (check)
            {
                case "Passing":
                    if (line1.Length < 5) { return false; }
                    ChannelEventArgs args = new ChannelEventArgs(line, line1[2]);
                    args.Channel = line1[1];
                    args.Time = new Time(line1[3],true);
                    // int.Parse throws on a non-numeric code. The cast accepts numbers outside 0
                    // to 5, which fall to the default branch and leave ChannelType as the
                    // constructor set it.
                    enumPassingType type = (enumPassingType)int.Parse(line1[4]);
                    // For example, code 4 (Manual) maps to Regular and code 2 (Totzeit) maps to
                    // Duplicated.
                    switch (type)
                    {
                        case enumPassingType.New:
                        case enumPassingType.Manual:
                            args.ChannelType = ChannelTypes.Regular;
                            break;
                        case enumPassingType.DecoderRetransmission:
                        case enumPassingType.ManualRetransmission:
                            args.ChannelType = ChannelTypes.Manually;
                            break;
                        case enumPassingType.Totzeit:
                            args.ChannelType = ChannelTypes.Duplicated;
                            break;
                        case enumPassingType.NotLastContact:
                            args.ChannelType = ChannelTypes.Deleted;
                            break;
                        default:
                            break;
                    }
                    // The bib comes from the ChannelEventArgs built from field 2, and the
                    // remaining values are copied across.
                    timing.OnBibPassing(new PassingEventArgs("") {Bib = args.Bib, Channel = args.Channel, Time = args.Time, ChannelType = args.ChannelType });
                    return true;
                case "Channel":
                    if (line1.Length < 5) { return false; }
                    args = new ChannelEventArgs(line, line1[2]);
                    args.Channel = line1[1];
                    args.Time = new Time(line1[3], true);
                    // Field 4 is cast straight to ChannelTypes here, without going through
                    // enumPassingType.
                    args.ChannelType = (ChannelTypes)int.Parse(line1[4]);
                    timing.OnChannel(args);
                    return true;
                default:
                    break;                        
            }
            return false;
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings s = new TimingSettings();
                s.Device = Devices.evdaro_TransponderManager;
                s.Layer = CommunicationSettings.enumLayer.TcpClient;
                s.TcpClientSettings.RemotePort = 4445;
                return s;
            }
        }




    }




}
