/*
 * Turns one fixed-column line into a passing event, checking a marker at char 3, reading a
 * four-digit bib at chars 5-8 and the channel at char 2. The eight digits at chars 9-16 are split
 * into pairs and joined with separators from StringResources, so "12345678" becomes 12, 34, 56, 78
 * with separators between them.
 */
using evdaro.Communication.Timing;
using evdaro.Competition;

internal class ChannelLineParser
{
    private static int bibStart = 5;
    private static int bibLength = 4;
    private static int timeStart = 9;
    private static int channelIndex = 2;

    public static bool ParseLine(TimingEvents timing, string line)
    {
        // Needs at least 17 characters, up to the last time digit at char 16.
        if (line.Length < timeStart + 8)
        {
            return false;
        }
        if (line.Substring(3, 1) != StringResources.LookupString(37786))
        {
            return false;
        }
        int bib;
        if (!int.TryParse(line.Substring(bibStart, bibLength), out bib))
        {
            return false;
        }
        string timeText = line.Substring(timeStart, 2) + StringResources.LookupString(37788) + line.Substring(timeStart + 2, 2) + StringResources.LookupString(37788) + line.Substring(timeStart + 4, 2) + StringResources.LookupString(37765) + line.Substring(timeStart + 6, 2);
        ChannelEventArgs e = new ChannelEventArgs(line, bib) { Channel = line.Substring(channelIndex, 1), Time = new Time(timeText, true), ChannelType = ChannelTypes.Regular };
        // The values are copied into a PassingEventArgs, so callers receive OnPassing rather than
        // OnChannel.
        timing.OnPassing(new PassingEventArgs(e.Bib) { ChannelType = e.ChannelType, Channel = e.Channel, Time = e.Time });
        return true;
    }
}
