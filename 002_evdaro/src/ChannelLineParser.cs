/*
 * Turns one fixed-column timing line into a bib passing. The length and a fixed marker at index 3
 * are checked first, the bib is read from columns 5 to 8, and the time is rebuilt from the eight
 * characters at index 9.
 */
using evdaro.Communication.Timing;
using evdaro.Competition;

internal class ChannelLineParser
{
    private static int bibStart = 5;
    private static int bibLength = 4;
    private static int timeStart = 9;
    private static int channelPosition = 2;

    public static bool ParseLine(TimingEvents timing, string line)
    {
        if (line.Length < 17) { return false; }
        if (line.Substring(3, 1) != "<unreadable-1>") { return false; }
        int bib;
        if (!int.TryParse(line.Substring(bibStart, bibLength), out bib)) { return false; }
        // The eight time characters are taken as four pairs and joined with fixed separators.
        string time = line.Substring(timeStart, 2) + "<unreadable-2>" + line.Substring(timeStart + 2, 2) + "<unreadable-2>" + line.Substring(timeStart + 4, 2) + "<unreadable-3>" + line.Substring(timeStart + 6, 2);
        ChannelEventArgs args = new ChannelEventArgs(line, bib) { Channel = line.Substring(channelPosition, 1), Time = new Time(time, true), ChannelType = ChannelTypes.Regular };
        timing.OnBibPassing(new PassingEventArgs(args.Bib) { ChannelType = args.ChannelType, Channel = args.Channel, Time = args.Time });
        return true;
    }
}
