/*
 * Turns a rising modem-control line on a serial port into a channel event named after the pin,
 * stamped with Clock.CurrentTime because the pin change carries no time of its own.
 */
using System;
using evdaro.Communication;
using evdaro.Competition;
using evdaro.Communication.Serial;

namespace evdaro.Communication.Timing.Evdaro
{
    public class SerialHandshake
    {
        internal static void OnSerialPinChanged(TimingEvents timing, SerialPinChangedEventArgs e)
        {
            // Only a pin going set produces an event; a pin dropping is ignored.
            if (e.IsSet)
            {
                string s = "";
                switch (e.Pin)
                {
                    case SerialPins.CarrierDetected:
                        s = "SER_DCD";
                        break;
                    case SerialPins.DatasetReady:
                        s = "SER_DSR";
                        break;
                    case SerialPins.ClearToSend:
                        s = "SER_CTS";
                        break;
                    default:
                        // Any pin other than DCD, DSR or CTS throws here.
                        throw new ArgumentOutOfRangeException();
                }
                timing.OnChannel(new ChannelEventArgs() { Channel = s, Time = Clock.CurrentTime });
            }
        }
    }
}
