/*
 * Holds the page layout settings for list reports: margins, paper, header and footer texts and
 * images, line heights and fonts, on top of XMLSettings. Category attributes group the properties
 * in a property grid. Fonts and images are kept as plain strings, font descriptions and file
 * names, while the matching Font and Bitmap properties are marked XmlIgnore and built from those
 * strings when read. Footer and unofficial texts hold percent-delimited tokens such as %page% and
 * %time%, which this class stores as plain text.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Drawing.Design;
using evdaro.Settings;
using evdaro.UserInterface;
using System;
using System.Xml.Serialization;

namespace evdaro.Reports {
    public class ListSettingsBase : XMLSettings {
        // categories
        public const string catMargins = "Margins";
        /// <summary>
        /// These constants feed the Category attributes below.
        /// </summary>
        public const string catPaper = "Paper";
        public const string catPdf = "PDF";
        public const string catFooter = "Footer";
        public const string catHeader = "Header";
        public const string catFont = "Fonts";
        public const string catLineHeights = "Line Heights";
        public const string catRows = "Rows";
        /// <summary>
        /// Has the same value as catRows, so properties tagged with either land in one group.
        /// </summary>
        public const string catTexts = "Rows";

        /// <summary>
        /// Carries no Category attribute and defaults to true.
        /// </summary>
        public bool AutoSizeColumns { get; set; } = true;

        /// <summary>
        /// All four margins are ints and default to 10.
        /// </summary>
        [Category(catMargins)]
        public int MarginTop { get => marginTop; set => marginTop = value; }
        int marginTop = 10;

        [Category(catMargins)]
        public int MarginLeft { get => marginLeft; set => marginLeft = value; }
        int marginLeft = 10;

        [Category(catMargins)]
        public int MarginBottom { get => marginBottom; set => marginBottom = value; }
        int marginBottom = 10;

        [Category(catMargins)]
        public int MarginRight { get => marginRight; set => marginRight = value; }
        int marginRight = 10;

        /// <summary>
        /// Uses the System.Drawing.Printing paper kinds and defaults to A4, in portrait because
        /// Landscape starts false.
        /// </summary>
        [Category(catPaper)]
        public PaperKind PaperKind { get => paperKind; set => paperKind = value; }
        PaperKind paperKind = PaperKind.A4;

        [Category(catPaper)]
        public bool Landscape { get => landscape; set => landscape = value; }
        bool landscape = false;

        [Category(catPdf)]
        public bool PdfPageFitWindow { get => pdfPageFitWindow; set => pdfPageFitWindow = value; }
        bool pdfPageFitWindow = true;

        /// <summary>
        /// Defaults to 20; the header image file names are set separately further down.
        /// </summary>
        [Category(catHeader)]
        public int HeaderImageHeight { get => headerImageHeight; set => headerImageHeight = value; }
        int headerImageHeight = 20;

        /// <summary>
        /// The four header column texts and the two header lines below all start empty.
        /// </summary>
        [Category(catHeader)]
        public string HeaderColumn1 { get => headerColumn1; set => headerColumn1 = value; }
        string headerColumn1 = "";

        [Category(catHeader)]
        public string HeaderColumn2 { get => headerColumn2; set => headerColumn2 = value; }
        string headerColumn2 = "";

        [Category(catHeader)]
        public string HeaderColumn3 { get => headerColumn3; set => headerColumn3 = value; }
        string headerColumn3 = "";

        [Category(catHeader)]
        public string HeaderColumn4 { get => headerColumn4; set => headerColumn4 = value; }
        string headerColumn4 = "";

        [Category(catHeader)]
        public string HeaderLine1 { get => headerLine1; set => headerLine1 = value; }
        string headerLine1 = "";

        [Category(catHeader)]
        public string HeaderLine2 { get => headerLine2; set => headerLine2 = value; }
        string headerLine2 = "";

        /// <summary>
        /// Column header height defaults to 4, column spacing to 2 and header column line height to
        /// 4.
        /// </summary>
        [Category(catHeader)]
        public int ColumnHeaderHeight { get => columnHeaderHeight; set => columnHeaderHeight = value; }
        int columnHeaderHeight = 4;

        [Category(catHeader)]
        public int ColumnSpaces { get => columnSpaces; set => columnSpaces = value; }
        int columnSpaces = 2;

        [Category(catHeader)]
        public float HeaderColumnLineHeight { get => headerColumnLineHeight; set => headerColumnLineHeight = value; }
        float headerColumnLineHeight = 4;

        [Category(catFooter)]
        public string FooterTopLeft { get => footerTopLeft; set => footerTopLeft = value; }
        string footerTopLeft = "";

        [Category(catFooter)]
        public string FooterTopMiddle { get => footerTopMiddle; set => footerTopMiddle = value; }
        /// <summary>
        /// The default middle footer texts carry %date%, %time%, %page% and %pages% tokens, kept
        /// here unchanged.
        /// </summary>
        string footerTopMiddle = "%date% - %time%";

        [Category(catFooter)]
        public string FooterTopRight { get => footerTopRight; set => footerTopRight = value; }
        string footerTopRight = "www.reportvendor.example";

        [Category(catFooter)]
        public string FooterBottomLeft { get => footerBottomLeft; set => footerBottomLeft = value; }
        string footerBottomLeft = "";

        [Category(catFooter)]
        public string FooterBottomMiddle { get => footerBottomMiddle; set => footerBottomMiddle = value; }
        string footerBottomMiddle = "Page %page% / %pages%";

        [Category(catFooter)]
        public string FooterBottomRight { get => footerBottomRight; set => footerBottomRight = value; }
        string footerBottomRight = "";

        /// <summary>
        /// Footer image height defaults to 20 and footer line height to 4.
        /// </summary>
        [Category(catFooter)]
        public int FooterImageHeight { get => footerImageHeight; set => footerImageHeight = value; }
        int footerImageHeight = 20;

        [Category(catFooter)]
        public int FooterLineHeight { get => footerLineHeight; set => footerLineHeight = value; }
        int footerLineHeight = 4;

        /// <summary>
        /// Defaults to 4 and is a float, unlike the int margins and footer line height, so
        /// fractional row heights are possible.
        /// </summary>
        [Category(catRows)]
        public float RowLineHeight { get => rowLineHeight; set => rowLineHeight = value; }
        float rowLineHeight = 4;

        /// <summary>
        /// The Editor attribute attaches ImageFileNameEditor for choosing this name in the grid;
        /// the name defaults to empty.
        /// </summary>
        [Category(catHeader)]
        [Editor(typeof(ImageFileNameEditor), typeof(UITypeEditor))]
        public string HeaderImageFilename { get => headerImageFilename; set => headerImageFilename = value; }
        public string headerImageFilename = "";
        /// <summary>
        /// Each read loads a new Bitmap from the file, and the caller owns it. Any failure, such as
        /// an empty or missing name, returns a 1×1 bitmap instead, so readers never get null.
        /// Browsable(false) and XmlIgnore keep it out of the grid and the saved XML.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Bitmap HeaderImage {
            get {
                try {
                    return new Bitmap(headerImageFilename);
                }
                catch (Exception) {
                    return new Bitmap(1, 1);
                }
            }
        }

        [Category(catHeader)]
        [Editor(typeof(ImageFileNameEditor), typeof(UITypeEditor))]
        public string HeaderImageLeftFilename { get => headerImageLeftFilename; set => headerImageLeftFilename = value; }
        public string headerImageLeftFilename = "";
        /// <summary>
        /// Same load-or-1×1 rule as HeaderImage, for the left header image file.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Bitmap HeaderImageLeft {
            get {
                try {
                    return new Bitmap(headerImageLeftFilename);
                }
                catch (Exception) {
                    return new Bitmap(1, 1);
                }
            }
        }


        [Category(catHeader)]
        [Editor(typeof(ImageFileNameEditor), typeof(UITypeEditor))]
        public string HeaderImageRightFilename { get => headerImageRightFilename; set => headerImageRightFilename = value; }
        public string headerImageRightFilename = "";
        /// <summary>
        /// Same load-or-1×1 rule as HeaderImage, for the right header image file.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Bitmap HeaderImageRight {
            get {
                try {
                    return new Bitmap(headerImageRightFilename);
                }
                catch (Exception) {
                    return new Bitmap(1, 1);
                }
            }
        }

        [Category(catFooter)]
        [Editor(typeof(ImageFileNameEditor), typeof(UITypeEditor))]
        public string FooterImageFilename { get => footerImageFilename; set => footerImageFilename = value; }
        public string footerImageFilename = "";
        /// <summary>
        /// Same load-or-1×1 rule as HeaderImage, for the footer image file.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public Bitmap FooterImage {
            get {
                try {
                    return new Bitmap(footerImageFilename);
                }
                catch (Exception) {
                    return new Bitmap(1, 1);
                }
            }

        }

        /// <summary>
        /// Parsed from rowFontString on first read and then cached. The setter turns the value into
        /// a string and parses it back, so the cache matches the text that is serialized.
        /// </summary>
        [XmlIgnore]
        [Category(catFont)]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(FontConverter))]
        public Font RowFont {
            get {
                if (rowFont == null)
                    rowFont = (Font)new FontConverter().ConvertFromString(rowFontString);
                return rowFont;
            }
            set {
                rowFontString = new FontConverter().ConvertToString(value);
                rowFont = (Font)new FontConverter().ConvertFromString(rowFontString);
            }
        }
        /// <summary>
        /// Public, so this FontConverter description of name, size and optional style is what goes
        /// into the XML.
        /// </summary>
        public string rowFontString = "Calibri; 8pt;";
        /// <summary>
        /// Null until the first read; assigning rowFontString directly after that leaves this cache
        /// unchanged, while the RowFont setter updates both.
        /// </summary>
        Font rowFont;

        /// <summary>
        /// Same string-backed caching as RowFont, defaulting to Calibri 6pt.
        /// </summary>
        [XmlIgnore]
        [Category(catFont)]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(FontConverter))]
        public Font FooterFont {
            get {
                if (footerFont == null)
                    footerFont = (Font)new FontConverter().ConvertFromString(footerFontString);
                return footerFont;
            }
            set {
                footerFontString = new FontConverter().ConvertToString(value);
                footerFont = (Font)new FontConverter().ConvertFromString(footerFontString);
            }
        }
        public string footerFontString = "Calibri; 6pt;";
        Font footerFont;

        /// <summary>
        /// Same string-backed caching as RowFont, defaulting to Arial Black 12pt italic.
        /// </summary>
        [XmlIgnore]
        [Category(catFont)]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(FontConverter))]
        public Font HeaderFont {
            get {
                if (headerFont == null)
                    headerFont = (Font)new FontConverter().ConvertFromString(headerFontString);
                return headerFont;
            }
            set {
                headerFontString = new FontConverter().ConvertToString(value);
                headerFont = (Font)new FontConverter().ConvertFromString(headerFontString);
            }
        }
        public string headerFontString = "Arial Black; 12pt; style=Italic";
        Font headerFont;

        /// <summary>
        /// Same string-backed caching as RowFont, defaulting to Arial Black 14pt italic.
        /// </summary>
        [XmlIgnore]
        [Category(catFont)]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(FontConverter))]
        public Font TitleFont {
            get {
                if (titleFont == null)
                    titleFont = (Font)new FontConverter().ConvertFromString(titleFontString);
                return titleFont;
            }
            set {
                titleFontString = new FontConverter().ConvertToString(value);
                titleFont = (Font)new FontConverter().ConvertFromString(titleFontString);
            }
        }
        public string titleFontString = "Arial Black; 14pt; style=Italic";
        Font titleFont;

        /// <summary>
        /// Same string-backed caching as RowFont, defaulting to Calibri 24pt bold.
        /// </summary>
        [XmlIgnore]
        [Category(catFont)]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(FontConverter))]
        public Font UnofficialFont {
            get {
                if (unofficialFont == null)
                    unofficialFont = (Font)new FontConverter().ConvertFromString(unofficialFontString);
                return unofficialFont;
            }
            set {
                unofficialFontString = new FontConverter().ConvertToString(value);
                unofficialFont = (Font)new FontConverter().ConvertFromString(unofficialFontString);
            }
        }
        public string unofficialFontString = "Calibri; 24pt; style=Bold";
        Font unofficialFont;

        /// <summary>
        /// Sits under the footer category, and its default contains the %time% token.
        /// </summary>
        [Category(catFooter)]
        public string UnofficialString { get => unofficialString; set => unofficialString = value; }
        string unofficialString = "UNOFFICIAL @ %time%";
    }
}
