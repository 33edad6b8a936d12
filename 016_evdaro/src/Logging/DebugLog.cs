/*
 * Appends tab-separated debug lines to a fixed CSV path that the static constructor opens once.
 * Each line holds the PC clock time, the Clock time and the message. If the file cannot be opened,
 * writer stays null and Write writes nothing.
 */
using System;
using System.IO;
using evdaro.Competition;
using evdaro.Assorted;

namespace evdaro.Logging
{
    /// <summary>
    /// This class provides a simple logging file mechanism
    /// </summary>

    public static class DebugLog
    {
        private static StreamWriter writer;

        static DebugLog()
        {
            try
            {

                writer = new StreamWriter(@"f:\log.csv");
            }
            catch (Exception ex)
            {
            }

        }

        public static void Write(string msg)
        {
            try
            {
                DateTime stampPC = System.DateTime.Now;
                DateTime stampCC = Clock.CurrentDateTime;

                if (writer != null)
                {
                    // Both times are shown to hundredths of a second, e.g. 14:03:07.25 and then
                    // 14:03:07.20.
                    writer.WriteLine(string.Format("{0:HH:mm:ss.ff}\t{1:HH:mm:ss.ff}\t{2}", stampPC, stampCC, msg));                    
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
