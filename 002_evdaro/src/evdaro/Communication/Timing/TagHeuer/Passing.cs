using System;
using System.Linq;
using System.Text;
using evdaro.Competition;

namespace evdaro.Communication.Timing.TagHeuer {
    /// <summary>
    /// Class to store information about a passing captured by the timing box
    /// </summary>
    public class Passing
    {
        /// <summary>
        /// TimeReceived property gets or sets the local Time on the computer when the passing was received
        /// </summary>
        private evdaro.Competition.Time timeReceived;
        public evdaro.Competition.Time TimeReceived
        {
            get { return timeReceived; }
            set { timeReceived = value; }
        }

        /// <summary>
        /// Line property gets or sets the original CSV-Line
        /// </summary>
        private string line;
        public string Line
        {
            get { return line; }
            set { line = value; }
        }

            /// <summary>
            /// InputType class contains all possible input-types / stations STA1, BOX1 ... 
            /// </summary>
        public enum InputTypes
        {
            STA,
            BOX,
            MAN,
            B01,
            B02,
            B03,
            B04,
            B05,
            B06,
            B07,
            B08,
            B09,
            B10,
            Unknown
        }

        private InputTypes inputType;
        /// <summary>
        /// InputType property gets or sets the current inputType.
        /// </summary>
        public InputTypes InputType
        {
            get { return inputType; }
            set { inputType = value; }
        }

        private string code;
        /// <summary>
        /// Code property gets or sets the code signal of a transponder.
        /// </summary>
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        private string bib;
        /// <summary>
        /// Bib property gets or sets the competitor's startnumber.
        /// </summary>
        public string Bib
        {
            get { return bib; }
            set { bib = value; }
        }

        private evdaro.Competition.Time time;
        /// <summary>
        /// Time property gets or sets the current time.
        /// </summary>
        public evdaro.Competition.Time Time
        {
            get { return time; }
            set { time = value; }
        }

        private int maxPower;
        /// <summary>
        /// MaxPower property gets or sets the max power.
        /// </summary>
        public int MaxPower
        {
            get { return maxPower; }
            set { maxPower = value; }
        }

        private int numberTimesSeen;
        /// <summary>
        /// NumberTimesSeen property gets or sts the the number of times seen.
        /// </summary>
        public int NumberTimesSeen
        {
            get { return numberTimesSeen; }
            set { numberTimesSeen = value; }
        }

        /// <summary>
        /// BatteryState enum contains all possible battery states.
        /// </summary>
        public enum BatteryPowerStates
        {
            /// <summary>
            /// Member order maps the battery digit 0 to 3 onto these values, so reordering changes
            /// how lines decode.
            /// </summary>
            Percentage100_75,
            Percentage75_50,
            Percentage50_25,
            Percentage25_0,
            Unknown
        }

        private BatteryPowerStates batteryState;
        /// <summary>
        /// BatteryState property gets or set the battery state.
        /// </summary>
        public BatteryPowerStates BatteryState
        {
            get { return batteryState; }
            set { batteryState = value; }
        }

        private int checksum;
        /// <summary>
        /// Check property gets or sets the current checksum.
        /// </summary>
        public int Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        private bool valid = false;
        /// <summary>
        /// Valid property gets or set a value stating whether the line's checksum has successfully been tested.
        /// </summary>
        public bool Valid
        {
            get { return valid; }
            set { valid = value; }
        }

        public enum PassingTypes
        {
            New,
            DecoderRetransmission,
            Totzeit,
            ManualRetransmission,
            Manual
        }

        private PassingTypes type;
        /// <summary>
        /// Type property gets or sets the passing type
        /// </summary>
        public PassingTypes Type
        {
            get { return type; }
            set { type = value; }
        }
        
        /// <summary>
        /// Passing class' constructor method.
        /// </summary>
        public Passing() { }

        /// <summary>
        /// Converts a line read from the timing to a Passing object.
        /// </summary>
        /// <param name="line">line to convert to passing</param>
        /// <returns>The Passing-Instance</returns>
        public static Passing FromLine(string line)
        {
            // The line has a fixed column layout: input type 1-3, code 5-10, time 12-23, power
            // 25-26, times seen 28-29, battery 31, checksum 33-36. A line that is too short, has
            // an input name outside InputTypes or has non-numeric fields makes this throw. A bad
            // checksum does not throw; it only leaves Valid false.
            Passing p = new Passing();
            p.Line = line;
            p.TimeReceived = evdaro.Competition.Clock.CurrentTime;
            p.Type = PassingTypes.New;
            // Enum.Parse here is case-sensitive, and "Unknown" is accepted like any other member
            // name.
            p.InputType = (InputTypes)Enum.Parse(typeof(InputTypes), line.Substring(1, 3));
            // The code is parsed and re-formatted, so padding and leading zeros drop: "000042"
            // becomes "42".
            p.Code = int.Parse(line.Substring(5, 6).Trim()).ToString();
            // The time is rebuilt as hh:mm:ss.fff from columns 12, 15, 18 and 21. The separator
            // characters between those columns are not read.
            p.Time = new evdaro.Competition.Time(line.Substring(12, 2) + ":" + line.Substring(15, 2) + ":" + line.Substring(18, 2) + "." + line.Substring(21, 3), true);
            p.MaxPower = int.Parse(line.Substring(25, 2));
            p.NumberTimesSeen = int.Parse(line.Substring(28, 2));

            int newPassing;
            // Digits 0 to 3 map to the enum by position. A larger digit or a non-digit gives
            // Unknown.
            if (int.TryParse(line.Substring(31, 1), out newPassing))
            {
                if (newPassing > 3)
                {
                    p.BatteryState = BatteryPowerStates.Unknown;
                }
                else
                {
                    p.BatteryState = (BatteryPowerStates)newPassing;
                }
            }
            else
            {
                p.BatteryState = BatteryPowerStates.Unknown;
            }

            p.Checksum = int.Parse(line.Substring(33, 4));
            p.Valid = p.CheckChecksum();
            return p;
        }

        /// <summary>
        /// Checks if the checksum is correct for the passings read from the timing.
        /// </summary>
        /// <returns>return true if checksum was valid</returns>
        public bool CheckChecksum()
        {
            // The sum covers bytes at indices 1 to 32, from the second character up to the one
            // before the checksum field. For example, 32 '0' characters would sum to 32 × 48 =
            // 1536. Non-ASCII characters count as '?' (63). A Line shorter than 33 characters
            // throws.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Line);

            int c = 0;
            for (int a = 2; a <= 33; a++)
            {
                c += bytes[a - 1];
            }
            return c == Checksum;
        }

        /// <summary>
        /// Converts the passing to a string
        /// </summary>
        /// <returns>passing as string</returns>
        public override string ToString()
        {
            // FromLine never sets Bib, so parsed passings print an empty number here.
            return "No. " + this.Bib + " Code " + this.Code + " at " + this.Time.ToString();
        }

    }
}
