/*
 * Decodes one TagHeuer passing line from fixed columns into a Passing and checks its checksum.
 * FromLine fills the properties, stamps the receive time and sets Valid from CheckChecksum;
 * ToString formats the passing for display.
 */
using System;
using System.Text;

namespace evdaro.Communication.Timing.TagHeuer
{
    public class Passing
    {
        public enum InputTypes { STA, BOX, MAN, B01, B02, B03, B04, B05, B06, B07, B08, B09, B10, Unknown }
        public enum BatteryPowerStates { Percentage100_75 = 0, Percentage75_50 = 1, Percentage50_25 = 2, Percentage25_0 = 3, Unknown=4 };
        public enum PassingTypes { New, DecoderRetransmission, Totzeit, ManualRetransmission, Manual };

        public Competition.Time TimeReceived { get; set; }
        public String Line { get; set; }
        public InputTypes InputType { get; set; }
        public String Code { get; set; }
        public String Bib { get; set; }
        public Competition.Time Time { get; set; }
        public int MaxPower { get; set; }
        public int NumberTimesSeen { get; set; }
        public BatteryPowerStates BatteryState { get; set; }
        public int Checksum { get; set; }
        public bool Valid { get; set; }
        public PassingTypes Type { get; set; }

        public Passing() { }

        public static Passing FromLine(String line)
        {
            Passing passing = new Passing();
            passing.Line = line;
            passing.TimeReceived = Competition.Clock.CurrentTime;
            passing.Type = PassingTypes.New;
            int v = 0;
            // Characters 1 to 3 must exactly match the name of an InputTypes member, or Enum.Parse
            // throws.
            passing.InputType = (InputTypes)Enum.Parse(typeof(InputTypes), line.Substring(1, 3));
            // Parsing to int and back drops leading zeros: "000123" becomes "123".
            passing.Code = int.Parse(line.Substring(5, 6).Trim()).ToString();
            // Builds "hh:mm:ss.fff" from four digit groups, skipping whatever separator characters
            // sit between them.
            passing.Time = new Competition.Time(line.Substring(12, 2) + ":" +
                line.Substring(15, 2) + ":" +
                line.Substring(18, 2) + "." +
                line.Substring(21, 3), true);
            passing.MaxPower = int.Parse(line.Substring(25, 2));
            passing.NumberTimesSeen = int.Parse(line.Substring(28, 2));
            // A digit from 0 to 3 maps straight onto the enum; a larger digit or a non-digit gives
            // Unknown.
            if (int.TryParse(line.Substring(31, 1), out v))
            {
                if (v > 3)
                    passing.BatteryState = BatteryPowerStates.Unknown;
                else
                    passing.BatteryState = (BatteryPowerStates)v;
            }
            else
                passing.BatteryState = BatteryPowerStates.Unknown;
            // The checksum field occupies characters 33 to 36 and is read as decimal, so a line
            // needs at least 37 characters.
            passing.Checksum = int.Parse(line.Substring(33, 4));
            passing.Valid=passing.CheckChecksum();
            return passing;
        }
        public bool CheckChecksum()
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Line);
            int sum = 0;
            // Adds the ASCII codes of characters 1 to 32, which is everything between the first
            // character and the checksum field, and compares the total with the decimal value read
            // from the line.
            for (int i = 2; i <= 33; i++)
                sum+= bytes[i-1];
            return sum == Checksum;
        }

        public override string ToString()
        {
            // FromLine never sets Bib, so it prints empty unless a caller assigns it.
            return "Startnummer " + Bib + "(" + Code + ")" + "@" + Time.ToString();
        }

    }
}
