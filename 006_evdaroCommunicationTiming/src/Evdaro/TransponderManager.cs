/*
 * Supplies TCP client defaults and decodes semicolon-separated lines from a transponder service
 * into events. The first field selects the record: an empty field means a passing, raised through
 * OnPassing with the passing type mapped onto a ChannelType, while "Kanal" means a channel record
 * whose type number is cast straight to ChannelTypes and raised through OnChannel. Both need at
 * least five fields, in the order record kind, channel, bib, time and type; any other record kind
 * returns false.
 */
using System;
using evdaro.Communication.Timing;

using evdaro.Communication;
using evdaro.Competition;


namespace evdaro.Communication.Timing.Evdaro
{
    public static class TransponderManager
    {
        /// <summary>
        /// The numeric type in field 4 is read by position: New 0, DecoderRetransmission 1, Totzeit
        /// 2, ManualRetransmission 3, Manual 4, NotLastContact 5.
        /// </summary>
        public enum enumPassingType
        {
            New,
            DecoderRetransmission,
            Totzeit,
            ManualRetransmission,
            Manual,
            NotLastContact
        }

        public static TimingSettings DefaultTimingSettings
        {
            get {
                return new TimingSettings()
                {
                    Device = Devices.evdaro_TransponderManager,
                    Layer = CommunicationSettings.enumLayer.TcpClient,
                    TcpClientSettings =
                    {
                        RemotePort = 4445
                    }
                };
            }
        }

        
        public static bool ParseLine(TimingEvents timing, string line)
        {
            // Empty fields are kept, so a passing line starts with an empty first field.
            string[] arr = line.Split(new string[] { ";" }, StringSplitOptions.None);
            if (arr.Length < 2)
            {
                return false;
            }
            else
            {

                switch (arr[0])
                {
                    case "":
                        {
                            if (arr.Length < 5)
                            {
                                return false;
                            }
                            // The bib is handed over as text from field 2.
                            ChannelEventArgs e = new ChannelEventArgs(line, arr[2]);
                            e.Channel = arr[1];
                            e.Time = new Time(arr[3], true);
                            // int.Parse throws on a non-numeric type field; a number outside the
                            // enum matches no case below, so ChannelType keeps its initial value.
                            enumPassingType type = (enumPassingType)int.Parse(arr[4]);
                            switch(type)
                            {
                                case enumPassingType.New:
                                case enumPassingType.Manual:
                                    e.ChannelType = ChannelTypes.Regular;
                                    break;
                                case enumPassingType.DecoderRetransmission:
                                case enumPassingType.ManualRetransmission:
                                    e.ChannelType = ChannelTypes.Manually;
                                    break;
                                case enumPassingType.Totzeit:
                                    e.ChannelType = ChannelTypes.Duplicated;
                                    break;
                                case enumPassingType.NotLastContact:
                                    e.ChannelType = ChannelTypes.Deleted;
                                    break;
                            }
                            // Example: fields empty, 3, 123, a time, 2 give channel "3", bib 123
                            // and Totzeit, reported as Duplicated.
                            timing.OnPassing(new PassingEventArgs("") { Bib = e.Bib, Channel = e.Channel, Time = e.Time, ChannelType = e.ChannelType });
                            return true;
                        }
                    case "Kanal":
                        {
                            if (arr.Length < 5)
                            {
                                return false;
                            }
                            else
                            {
                                ChannelEventArgs e = new ChannelEventArgs(line, arr[2]);
                                e.Channel = arr[1];
                                e.Time = new Time(arr[3], true);
                                // Here the number is cast directly, so it must follow the
                                // ChannelTypes numbering rather than enumPassingType.
                                e.ChannelType = (ChannelTypes)int.Parse(arr[4]);
                                timing.OnChannel(e);
                                return true;
                            }
                        }
                    default:
                        return false;               
                }
            }
        }
    }
}
