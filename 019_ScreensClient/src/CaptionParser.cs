namespace ScreensClient
{
    /// <summary>
    /// Splits one Excel cell that holds both captions of an entry, such as "BERG Anna" (left
    /// caption first), "Anna Berg" (right caption first) or "Berg, Anna". A cell without the
    /// separator is all left caption.
    /// </summary>
    public static class CaptionParser
    {
        /// <summary>
        /// The left caption is the first word, the right caption the rest.
        /// </summary>
        public static void SplitLeftRight(string text, out string leftCaption, out string rightCaption)
        {
            Split(text.Trim(), text.Trim().IndexOf(' '), out leftCaption, out rightCaption);
        }

        /// <summary>
        /// The left caption is the last word, the right caption what comes before it.
        /// </summary>
        public static void SplitRightLeft(string text, out string rightCaption, out string leftCaption)
        {
            int index = text.Trim().LastIndexOf(' ');
            if (index < 0)
            {
                Split(text.Trim(), index, out leftCaption, out rightCaption);
                return;
            }
            Split(text.Trim(), index, out rightCaption, out leftCaption);
        }

        /// <summary>
        /// The left caption stands before the first comma, the right caption after it.
        /// </summary>
        public static void SplitCommaSeparated(string text, out string leftCaption, out string rightCaption)
        {
            Split(text.Trim(), text.Trim().IndexOf(','), out leftCaption, out rightCaption);
        }

        static void Split(string text, int index, out string first, out string second)
        {
            if (index < 0)
            {
                first = text;
                second = "";
                return;
            }
            first = text.Substring(0, index).Trim();
            second = text.Substring(index + 1).Trim();
        }
    }
}
