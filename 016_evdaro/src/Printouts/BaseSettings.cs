/*
 * Holds the page layout values for a report: four margins that default to 10, a paper kind that
 * defaults to A4, landscape off, and a PDF fit-window flag off. Each property reads and writes its
 * private field with no range checks. The Category attributes sort the properties into the
 * Margins, Paper and PDF groups for tools that read ComponentModel categories.
 */
using System.ComponentModel;
using System.Windows.Markup;
using System.Drawing.Printing;
using System.Windows;


namespace evdaro.Printouts
{
    /// <summary>
    /// Base settings determining report layout.
    /// </summary>
    public class BaseSettings
    {
        public const string catMargins = "Margins";
        [Category(catMargins)]
        public int MarginTop { get { return marginTop; } set { marginTop = value; } }
        /// <summary>
        /// Declared among the margin properties, but used only by PaperKind and Landscape.
        /// </summary>
        public const string catPaper = "Paper";
        [Category(catMargins)]
        public int MarginLeft { get { return marginLeft; } set { marginLeft = value; } }
        [Category(catMargins)]
        public int MarginBottom { get { return marginBottom; } set { marginBottom = value; } }
        [Category(catMargins)]
        public int MarginRight { get { return marginRight; } set { marginRight = value; } }
        [Category(catPaper)]
        public PaperKind PaperKind { get { return paperKind; } set { paperKind = value; } }
        /// <summary>
        /// Backing fields start at the defaults, so a new instance is a usable A4 portrait layout.
        /// </summary>
        int marginTop = 10;
        int marginLeft = 10;
        int marginBottom = 10;
        int marginRight = 10;
        PaperKind paperKind = PaperKind.A4;
        bool landscape = false;
        public const string catPdf = "PDF";
        bool pdfPageFitWindow = false;

        [Category(catPaper)]
        public bool Landscape { get { return landscape; } set { landscape = value; } }
        [Category(catPdf)]
        public bool PdfPageFitWindow { get { return pdfPageFitWindow; } set { pdfPageFitWindow = value; } }
    }
}
