using evdaro.Competition;

namespace TimingSimulator
{
    /// <summary>
    /// Builds the lines an ALGE timer prints, in the column layout the timing library reads:
    /// column 0 the information flag, 1-4 the bib, 5 the course, 6-8 the channel, 10-22 the time.
    /// </summary>
    public static class Alge
    {
        public enum EnumInformation { None, Questioned, ManuallyEdited, Cleared, Stared, Memory, Blocked, DelayedTime }

        public enum EnumCourse { None, Red, Blue }

        private static readonly string informationFlags = " ?ic*mbt";

        public static string GetChannelLine(EnumInformation information, int bib, EnumCourse course, string channel, Time time, Precision precision)
        {
            return informationFlags[(int)information] + bib.ToString("0000") + GetCourse(course) + channel.PadRight(3).Substring(0, 3) + " " + time.ToAlgeTime(precision);
        }

        /// <summary>
        /// The bib at the start: "n0007"; on a parallel course "S0007" with the course letter.
        /// </summary>
        public static string GetStageLine(EnumCourse course, int bib)
        {
            return (course == EnumCourse.None ? "n" : "S") + bib.ToString("0000") + GetCourse(course).Trim();
        }

        private static string GetCourse(EnumCourse course)
        {
            switch (course)
            {
                case EnumCourse.Red:
                    return "I";
                case EnumCourse.Blue:
                    return "b";
                default:
                    return " ";
            }
        }
    }
}
