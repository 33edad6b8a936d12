/*
 * Handles the TagHeuer decoder protocol on a Timing connection. Raw byte blocks are scanned for
 * resend prompts, and each received line is cleaned; a line starting with "<" is parsed into a
 * Passing and raised as a passing event. Every line of adequate length that reaches the parser is
 * answered with an acknowledge, except one identical to the last parsed line, which is dropped
 * unanswered. DefaultTagHeuerSettings supplies the serial connection profile.
 */
using System;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.TagHeuer;

internal class TimingMessageHandler
{
    public static bool ProcessBytes(Timing timing, byte[] bytes)
    {
        // Each byte with value 7 in the block sends its own resend request, and the method returns
        // false in every case.
        for (int i = 0; i < bytes.Length; i++)
        {
            if (bytes[i] == 7)
                SendResendRequest(timing);
        }
        return false;
    }

    public static bool ProcessLine(Timing timing, String line)
    {
        // Removes the listed control and filler characters from both ends before the prefix
        // checks.
        line = line.Trim(new char[] {Convert.ToChar(07), Convert.ToChar(0), Convert.ToChar(10), Convert.ToChar(13), Convert.ToChar(0xD2), Convert.ToChar(0xF0), Convert.ToChar(0xCC), Convert.ToChar(0xFFFD) } );
        if (line.StartsWith("["))
        {
            return ParseTagHeuerTimeReport(timing, line);
        }
        if (line.StartsWith("<"))
        {
            return ParseTagHeuerTimingPassing(timing, line);
        }
        return false;
    }
    /// <summary>
    /// Shared by all Timing instances, and set only after a line parses without an exception.
    /// </summary>
    static String lastLineInterpreted="";
    static bool ParseTagHeuerTimingPassing(Timing timing, String line)
    {
        // 37 characters covers every column that Passing.FromLine reads.
        if (line.Length >= 37)
        {
            if (lastLineInterpreted == line)
                return false;
            Passing passing = null;
            try
            {
                passing = Passing.FromLine(line);
                lastLineInterpreted = line;
                PassingEventArgs passing_event_args = new PassingEventArgs(passing.Code);
                passing_event_args.Channel = passing.InputType.ToString();
                passing_event_args.Time = passing.Time;
                timing.TimingEvents.OnPassing(passing_event_args);

            }
            catch (Exception)
            {
                    return false;
            }
            finally
            {
                // Runs after success and after a parse failure alike, so any non-repeated line of
                // adequate length is acknowledged.
                SendAcknowledge(timing);
            }
            return true;
        }
        return false;
    }
    static bool ParseTagHeuerTimeReport(Timing timing, String line)
    {
        return false;
    }
    public static TimingSettings DefaultTagHeuerSettings
    {
        get
        {
            TimingSettings settings = new TimingSettings();
            settings.Device = Devices.TagHeuer_ChronelecDecoder;
            settings.Layer = CommunicationSettings.enumLayer.Serial;
            // Serial at 19200 baud; a UDP listening port of 2008 is filled in as well.
            settings.SerialSettings.Baudrate=19200;
            settings.UdpReceiveSettings.ListeningPort=2008;
            return settings;
        }
    }
    public static void SendAcknowledge(Timing timing)
    {
        timing.SendBytes(new byte[]{27, 0x11} , null);
    }
    public static void SendResendRequest(Timing timing)
    {
        timing.SendBytes(new byte[] {27, 0x12}, null);
    }
}
