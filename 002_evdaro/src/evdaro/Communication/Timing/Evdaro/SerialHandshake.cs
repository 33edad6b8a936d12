/*
 * Converts serial handshake pin changes into channel events named after the pin, stamped with the
 * competition clock rather than a time sent by the device.
 */
using System;
using evdaro.Communication.Serial;

namespace evdaro.Communication.Timing.Evdaro
{
    public class SerialHandshake
    {

        internal static void HandlePinChange(TimingEvents timing, SerialPinChangedEventArgs args)
        {
            // Only pins that became set produce an event; a cleared pin is ignored.
            if (!args.IsSet)
            {
                return;
            }
            string channel = "";
            switch (args.Pin)
            {
                case SerialPins.DatasetReady:
                    channel = "DSR";
                    break;
                case SerialPins.ClearToSend:
                    channel = "CTS";
                    break;
                case SerialPins.CarrierDetected:
                    channel = "CD";
                    break;
                // Any pin other than DSR, CTS or CD throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            timing.OnChannel(new ChannelEventArgs { Channel = channel, Time = Competition.Clock.CurrentTime });
        }


    }
}
