/*
 * Holds a row of per-character formatted texts, each with an optional fixed cell width, and
 * derives the row's total width, its height and the width in front of the first decimal point.
 * TextElement2 fills it for character-by-character drawing.
 */
using System.Windows.Media;
using System.Linq;
using System.Collections.Generic;

namespace Screens.Exchange.UserControls
{

    /// <summary>
    /// A cell width above 0 replaces the glyph's own width; 0 or less means the glyph's natural
    /// width is used.
    /// </summary>
    public struct MyFormattedText {
        public double Width;
        public FormattedText FormattedText;
        public MyFormattedText(FormattedText formattedText, double width) {
            this.FormattedText = formattedText;
            this.Width = width;
        }

        internal double GetEffectiveWidth() {
            if (this.Width > 0) return this.Width;
            // The fallback includes trailing whitespace, so a lone space character still advances
            // the row.
            return FormattedText.WidthIncludingTrailingWhitespace;
        }
    }


    public class MyFormattedTexts
    {
        public List<MyFormattedText> Characters
        {
            get;
            set;
        } = new List<MyFormattedText>();

        /// <summary>
        /// Sum of the effective widths, e.g. two 30-wide cells plus an 8-wide natural '.' give 68.
        /// </summary>
        public double Width
        {
            get
            {
                var result = 0.0;
                foreach (var x in Characters)
                {
                    result += x.GetEffectiveWidth();
                }
                return result;
            }
        }

        public double Height
        {
            get
            {
                // This guard is needed because Enumerable.Max throws on an empty sequence.
                if (Characters.Count == 0) return 0;
                return Characters.Max(d => d.FormattedText.Height);
            }
        }

        /// <summary>
        /// Sums widths up to, but not including, the first element whose text is "."; with no point
        /// it equals Width.
        /// </summary>
        public double WidthBeforePoint
        {
            get
            {
                if (Characters.Count == 0) return 0;
                var result = 0.0;
                foreach (var x in Characters)
                {
                    if (x.FormattedText.Text == ".")
                        break;
                    result += x.GetEffectiveWidth();
                }
                return result;
            }
        }
    }

}
