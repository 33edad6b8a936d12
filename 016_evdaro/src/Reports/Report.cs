/*
 * Lays out a paginated tabular report in a C1 PDF document. All layout is in millimetres, and the
 * drawing helpers convert to points. A caller fills ColumnHeaders and Rows, or sets
 * Options.UserDrawn with a UserDraw callback, may call PreparePdf to widen columns, then calls a
 * public PrintPdf overload. The body pass opens each page through PrintPagePdf, which draws the
 * header and returns the band free for rows, and rows advance a shared vertical offset and
 * CurrentRow. Footers are stamped in a second pass once the page total is known, and reports built
 * with isFirst false append to a static document shared with the earlier report.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using C1.C1Excel;
using C1.C1Pdf;

namespace evdaro.Reports
{
    public class Report
    {
        public Options Options = new Options();
        /// <summary>
        /// Shared across instances: a report built with isFirst true stores its document here, and
        /// later reports built with isFirst false draw into that same document.
        /// </summary>
        protected static C1PdfDocument pdfCombined;
        protected C1PdfDocument pdf;
        /// <summary>
        /// Keyed by token name without the percent signs; time and date are fixed at construction,
        /// while page and pages are rewritten before each footer is drawn.
        /// </summary>
        protected Dictionary<string, string> placeholders = new Dictionary<string, string>();
        public List<ColumnHeaderRow> ColumnHeaders = new List<ColumnHeaderRow>();
        public List<Row> Rows = new List<Row>();
        /// <summary>
        /// One StringFormat serves every DrawString call, which overwrites its Alignment each time;
        /// text is always single-line, vertically centred and trimmed by character.
        /// </summary>
        protected StringFormat sf;

        public ListSettingsBase Settings;
        /// <summary>
        /// Index of the next Rows entry to draw; the body loop starts from it and advances it, so
        /// it ends equal to Rows.Count.
        /// </summary>
        public int CurrentRow;
        /// <summary>
        /// Position within the current group; a GroupRow resets it, and SingleRow shades rows where
        /// it is odd.
        /// </summary>
        public int CurrentRowInGroup;
        public RectangleF PrintableArea;
        /// <summary>
        /// Stays Empty until the first page is opened, which tells the row loop to start a page
        /// before the first row.
        /// </summary>
        public RectangleF PrintableAreaRows = RectangleF.Empty;
        /// <summary>
        /// Gap in millimetres added after each column of positive width.
        /// </summary>
        public float SpaceX = 1;
        /// <summary>
        /// Number of pages already in a shared document when this report began, so page numbers and
        /// the first-page test count from this report's own first page.
        /// </summary>
        protected int firstPageOffset;

        public enum Types
        {
            PreviewPdf,
            FilePdf,
            Excel,
        }

        public delegate void UserDrawEventHandler(ref bool needNextPage);
        public UserDrawEventHandler UserDraw;
        
        /// <summary>
        /// Builds a standalone report with its own document, clearing the page list so every page
        /// comes from PrintPagePdf. PrintableArea is the page size converted from points to
        /// millimetres minus the margins: a 595.28 pt wide page is about 210 mm, so margins of 15
        /// and 15 leave about 180 mm.
        /// </summary>
        public Report(ListSettingsBase settings)
        {
            Settings = settings;
            Options.AutosizeColumns = settings.AutoSizeColumns;
            
            pdf = new C1PdfDocument(Settings.PaperKind, Settings.Landscape);
            pdf.FontType = FontTypeEnum.Embedded;
            pdf.ImageQuality = ImageQualityEnum.High;
            pdf.Compression = CompressionEnum.BestCompression;
            pdf.DocumentInfo.Creator = "created by evdaro (www.evdaro.example)";
            pdf.DocumentInfo.Author = "created by evdaro (www.evdaro.example)";
            pdf.ViewerPreferences.FitWindow = Settings.PdfPageFitWindow;
            sf = new StringFormat();
            sf.LineAlignment=StringAlignment.Center;
            sf.Trimming = StringTrimming.Character;
            sf.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
            placeholders["time"] = DateTime.Now.ToLongTimeString();
            placeholders["date"] = DateTime.Now.ToShortDateString();
            pdf.Pages.Clear();
            
            PrintableArea = new RectangleF(Settings.MarginLeft, Settings.MarginTop, point2mm(pdf.PageSize.Width) - Settings.MarginLeft - Settings.MarginRight, point2mm(pdf.PageSize.Height) - Settings.MarginTop - Settings.MarginBottom);
        }

        /// <summary>
        /// With isFirst true this creates the document and publishes it in pdfCombined; otherwise
        /// it reuses that document and records how many pages it already holds, so the else branch
        /// needs an earlier isFirst report to have run.
        /// </summary>
        public Report(ListSettingsBase settings, bool isFirst)
        {
            Settings = settings;
            Options.AutosizeColumns = settings.AutoSizeColumns;
            if (isFirst)
            {
                pdf = new C1PdfDocument(Settings.PaperKind, Settings.Landscape);
                pdf.FontType = FontTypeEnum.Embedded;
                pdf.ImageQuality = ImageQualityEnum.High;
                pdf.Compression = CompressionEnum.BestCompression;
                pdf.DocumentInfo.Creator = "created by evdaro (www.evdaro.example)";
                pdf.DocumentInfo.Author = "created by evdaro (www.evdaro.example)";
                pdf.ViewerPreferences.FitWindow = Settings.PdfPageFitWindow;
                pdf.Pages.Clear();
                pdfCombined = pdf;
            } else {
                pdf = pdfCombined;
                firstPageOffset = pdf.Pages.Count;
            }
            sf = new StringFormat();
            sf.LineAlignment=StringAlignment.Center;
            sf.Trimming = StringTrimming.Character;
            sf.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap | StringFormatFlags.LineLimit;
            placeholders.Add("time", DateTime.Now.ToLongTimeString());
            placeholders.Add("date", DateTime.Now.ToShortDateString());
            PrintableArea = new RectangleF(Settings.MarginLeft, Settings.MarginTop, point2mm(pdf.PageSize.Width) - Settings.MarginLeft - Settings.MarginRight, point2mm(pdf.PageSize.Height) - Settings.MarginTop - Settings.MarginBottom);
        }

        /// <summary>
        /// Must run before PrintPdf for autosizing to matter, since column widths are read while
        /// headers and rows are drawn.
        /// </summary>
        public virtual void PreparePdf()
        {
            // AUTOSIZE COLUMNS
            if (Options.AutosizeColumns)
            {
                AutosizeColumns();
            }
        }

        /// <summary>
        /// Grows columns round-robin by one unit each, in the first header row and at the same
        /// index in every further header row (which therefore needs at least as many columns),
        /// until the total reaches the printable width. The check precedes each increment, so it
        /// can overshoot by under one unit: with 180 available and 178.5 used, column A reaches
        /// 179.5, column B 180.5, then the next check returns. The Exists test ensures something
        /// grows each pass, so the loop ends.
        /// </summary>
        private void AutosizeColumns() {
            if (ColumnHeaders.Count > 0){
                if (ColumnHeaders[0].Columns.Exists(c => c.AllowWidthAdjust && c.Width > 0))
				{
					while (true)
					{
						for (int i = 0; i < ColumnHeaders[0].Columns.Count; i++)
						{
							Column column = ColumnHeaders[0].Columns[i];
							if (column.AllowWidthAdjust && column.Width > 0)
							{
								if (GetWidthColumns() < PrintableArea.Width)
								{
									column.Width++;
									for (int j = 1; j < ColumnHeaders.Count; j++)
									{
										ColumnHeaders[j].Columns[i].Width++;
									}
								}
								else
								{
									return;
								}
							}
						}
					}
				}
            }
        }

		/// <summary>
		/// Adds SpaceX for every column of the first header row, including zero-width ones, unlike
		/// the header drawing which skips their gap.
		/// </summary>
		private float GetWidthColumns()
		{
			float sum = 0;
			foreach (Column column in ColumnHeaders[0].Columns)
			{
				sum += column.Width + SpaceX;
			}
			return sum;
		}
		
		/// <summary>
		/// Draws the body, then revisits only this report's pages to stamp footers, because %pages%
		/// is known only once the last page exists. Example: with 5 pages already in the shared
		/// document and 3 added, i runs 5 to 7, giving page 1 to 3 of 3. The file is then saved
		/// and, if open is true, started through the operating system; any failure there becomes
		/// UnableToOpenFileException.
		/// </summary>
		public virtual void PrintPdf(string path, bool open)
        {   
            PrintPdf();
            for (int i = firstPageOffset; i < pdf.Pages.Count; i++)
            {
                pdf.CurrentPage = i;
                placeholders["page"] = (i + 1 - firstPageOffset).ToString();
                placeholders["pages"] = (pdf.Pages.Count - firstPageOffset).ToString();
                PrintFooterPdf();
            }
            pdf.Save(path);
            if (open)
            {
                try
                {
                    System.Diagnostics.Process.Start(path);
                }
                catch (Exception)
                {
                    throw new UnableToOpenFileException();
                }
            }
        }
        
        /// <summary>
        /// Same body and footer passes, but the document is not saved here.
        /// </summary>
        public virtual void PrintPdf(bool moreJobsToFollow)
        {   
            PrintPdf();
            for (int i = firstPageOffset; i < pdf.Pages.Count; i++)
            {
                pdf.CurrentPage = i;
                placeholders["page"] = (i + 1 - firstPageOffset).ToString();
                placeholders["pages"] = (pdf.Pages.Count - firstPageOffset).ToString();
                PrintFooterPdf();
            }
        }

        /// <summary>
        /// In row mode a page is opened before the first row, when a row reports it will not fit at
        /// offY, or when it demands a break; Draw returns the offset below what it drew. With no
        /// rows, one page with headers and footer space is still produced. A GroupRow sets
        /// CurrentRowInGroup to -1 so the increment leaves 0 for the next row. In user-drawn mode
        /// the callback reads PrintableAreaRows for each fresh page and sets needNextPage to ask
        /// for another.
        /// </summary>
        private void PrintPdf()
        {
            float offY=0;
            if (!Options.UserDrawn)
            {
                if (Rows.Count == 0)
                {
                    PrintableAreaRows = PrintPagePdf();
                    offY = PrintableAreaRows.Top;
                } else 
                {
                    for (int i = CurrentRow; i < Rows.Count; i++)
                    {
                        Row row = Rows[i];
                        if (PrintableAreaRows == RectangleF.Empty || row.RequiresPageBreak(this, offY) || row.RequiresPageBreakBefore)
                        {
                            PrintableAreaRows = PrintPagePdf();
                            offY = PrintableAreaRows.Top;
                        }
                        offY = row.Draw(this, offY);
                        if (row is GroupRow)
                            CurrentRowInGroup = -1;
                        CurrentRowInGroup++;
                        CurrentRow++;
                    }
                }
            } 
            else 
            {
                bool needNextPage = false;
                PrintableAreaRows = PrintPagePdf();
                offY = PrintableAreaRows.Top;
                UserDraw(ref needNextPage);
                while (needNextPage) 
                {
                    PrintableAreaRows = PrintPagePdf();
                    offY = PrintableAreaRows.Top;
                    UserDraw(ref needNextPage);
                }
            }
        }

        /// <summary>
        /// Opens a page, draws the header and optional unofficial banner, and returns the band for
        /// rows: from below those down to above a footer reserve of two footer lines plus the
        /// footer image height. SingleRow also calls this when subrows overflow.
        /// </summary>
        internal RectangleF PrintPagePdf()
        {
            pdf.NewPage();
            float offY = Settings.MarginTop;
            offY = PrintHeaderPdf(offY);
            offY = PrintUnofficialPdf(offY);
            float top = offY;
            offY = PrintableArea.Bottom - (2 * Settings.FooterLineHeight + Settings.FooterImageHeight);
            return new RectangleF(Settings.MarginLeft, top, PrintableArea.Width, offY - top);
        }
        
        /// <summary>
        /// first is true only on this report's first page, since NewPage has just added it. That
        /// page gets both header lines, the title, a rule and the four-column info block; later
        /// pages join both header lines in the first line and show the title in the second. Every
        /// page ends with the column header rows on black bars, and the returned offset lies below
        /// the last one.
        /// </summary>
        private float PrintHeaderPdf(float offY)
        {
            float x, y, w, h;
            bool first = pdf.Pages.Count-firstPageOffset==1;
            x = Settings.MarginLeft;
            y = offY;
            w = PrintableArea.Width;
            h = Settings.HeaderImageHeight;
            // Header image height is reserved only when logos are shown.
            if (!Options.NoLogos){
                if (h > 0)
                {
                    DrawImage(Settings.HeaderImage, x, y, w, h);
                }
                offY += h;
            }

            x = Settings.MarginLeft;
            y = offY;
            w = 10f;
            h = 10f;
            // Corner images are 10 mm squares; the two header lines sit in the band between them.
            DrawImage(Settings.HeaderImageLeft, x, y, w, h);
            x = PrintableArea.Right - w;
            DrawImage(Settings.HeaderImageRight, x, y, w, h);
            x = Settings.MarginLeft + w;
            w = PrintableArea.Width - 2 * w;
            h = 5f;
            string headerLine1 = ParseText(first ? Options.HeaderLine1 : Options.HeaderLine1 + " - " + Options.HeaderLine2);
            DrawString(headerLine1, Settings.HeaderFont, Color.Black, StringAlignment.Center, x, y, w, h);
            offY += h;
            y = offY;
            string headerLine2 = ParseText(first ? Options.HeaderLine2 : Options.Title);
            DrawString(headerLine2, Settings.HeaderFont, Color.Black, StringAlignment.Center, x, y, w, h);
            offY += h;

            x = Settings.MarginLeft;
            y = offY;
            w = PrintableArea.Width;
            DrawLine(Color.Black, 0.1f, x, y, x + w, y);
            if (first) {
                y = offY;
                h = 6f;
                string title = ParseText(Options.Title);
                DrawString(title, Settings.TitleFont, Color.Black, StringAlignment.Center, x,y,w,h);
                offY += h;

                y = offY;
                DrawLine(Color.Black, 0.1f, x, y, x + w, y);
                ParseColumnHeaders(out var headerColumn1, out var headerColumn2, out var headerColumn3, out var headerColumn4, out var maxRows);
                
                // Each slot is a quarter of the width, but the first and third texts get a
                // double-width box, so their text may extend across the following slot.
                w = PrintableArea.Width / 4;
                h = Settings.HeaderColumnLineHeight;
                for (int i = 0; i < maxRows; i++) {
                    DrawString(headerColumn1[i], Settings.RowFont, Color.Black, StringAlignment.Near, x, y, w * 2, h);
                    DrawString(headerColumn2[i], Settings.RowFont, Color.Black, StringAlignment.Near, x + w, y, w , h);
                    DrawString(headerColumn3[i], Settings.RowFont, Color.Black, StringAlignment.Near, x + w * 2, y, w * 2, h);
                    DrawString(headerColumn4[i], Settings.RowFont, Color.Black, StringAlignment.Near, x + w * 3, y, w, h);
                    y += h;
                }
                // Half a line of space separates the info block from the column headers.
                y += h / 2;
                offY = y;
            }

            offY += 0.1f;
            y = offY;
            x = Settings.MarginLeft;
            for (int i=0; i<ColumnHeaders.Count;i++) {
                FillRectangle(Color.Black, x, y, PrintableArea.Width, Settings.RowLineHeight);
                ColumnHeaderRow columnHeaderRow=ColumnHeaders[i];
                foreach (Column column in columnHeaderRow.Columns) {
                    column.Draw(this, x, y);
                    // Zero-width columns add neither width nor SpaceX to x.
                    x += column.Width + (column.Width > 0 ? SpaceX : 0);
                }
                y += Settings.RowLineHeight;
                x = Settings.MarginLeft;
            }

            return y;
        }

        /// <summary>
        /// Splits each setting on '|' into lines and pads the shorter lists with empty strings so
        /// all four can be indexed up to maxRows. Example: "a|b|c" and "x" give maxRows 3, and the
        /// second list becomes x plus two empty entries.
        /// </summary>
        private void ParseColumnHeaders(out List<string> headerColumn1, out List<string> headerColumn2, 
            out List<string> headerColumn3, out List<string> headerColumn4, out int maxRows)
        {
            headerColumn1 = Settings.HeaderColumn1.Split(new[] { "|" }, StringSplitOptions.None).ToList();
            headerColumn2 = Settings.HeaderColumn2.Split(new[] { "|" }, StringSplitOptions.None).ToList();
            headerColumn3 = Settings.HeaderColumn3.Split(new[] { "|" }, StringSplitOptions.None).ToList();
            headerColumn4 = Settings.HeaderColumn4.Split(new[] { "|" }, StringSplitOptions.None).ToList();
                
            maxRows = headerColumn1.Count;
            if (headerColumn2.Count > maxRows) maxRows = headerColumn2.Count;
            if (headerColumn3.Count > maxRows) maxRows = headerColumn3.Count;
            if (headerColumn4.Count > maxRows) maxRows = headerColumn4.Count;
            while (headerColumn1.Count < maxRows) headerColumn1.Add("");
            while (headerColumn2.Count < maxRows) headerColumn2.Add("");
            while (headerColumn3.Count < maxRows) headerColumn3.Add("");
            while (headerColumn4.Count < maxRows) headerColumn4.Add("");
        }
        
        /// <summary>
        /// Adds a 20 mm banner under the header when Options.Unofficial is set; otherwise the
        /// offset comes back unchanged.
        /// </summary>
        private float PrintUnofficialPdf(float offY)
        {
			if(Options.Unofficial)
			{
                float x = Settings.MarginLeft;
                float w = PrintableArea.Width;
                float h = 20;
                DrawString(ParseText(Settings.UnofficialString), Settings.UnofficialFont, Color.Black, StringAlignment.Center, x, offY, w, h);
                offY += h;
            }
            return offY;
        }

        /// <summary>
        /// Draws two lines of left, centred and right-aligned texts, each a third of the width,
        /// with a rule between them, then the footer image when logos are shown. The band starts
        /// two footer lines plus the image height above the printable bottom; with NoLogos the
        /// image height is left out, so the texts sit at the very bottom. The caller sets the page
        /// and pages placeholders beforehand.
        /// </summary>
        private float PrintFooterPdf()
        {
            float x, y, w, h;
            float bottomBackup = PrintableArea.Bottom - (2 * Settings.FooterLineHeight + (Options.NoLogos ? 0 : Settings.FooterImageHeight));
            x = Settings.MarginLeft;
            y = bottomBackup;
            w = PrintableArea.Width / 3;
            h = Settings.FooterLineHeight;
            DrawString(ParseText(Settings.FooterTopLeft), Settings.FooterFont, Color.Black, StringAlignment.Near, x, y, w, h);
            x = Settings.MarginLeft + w;
            DrawString(ParseText(Settings.FooterTopMiddle), Settings.FooterFont, Color.Black, StringAlignment.Center, x, y, w, h);
            x = Settings.MarginLeft + 2 * w;
            DrawString(ParseText(Settings.FooterTopRight), Settings.FooterFont, Color.Black, StringAlignment.Far, x, y, w, h);
            bottomBackup += h;

            x = Settings.MarginLeft;
            y = bottomBackup;
            w = PrintableArea.Width;
            DrawLine(Color.Black, 0.1f, x, y, PrintableArea.Right, y);
            x = Settings.MarginLeft;
            y = bottomBackup;
            w = PrintableArea.Width / 3;
            h = Settings.FooterLineHeight; ;
            DrawString(ParseText(Settings.FooterBottomLeft), Settings.FooterFont, Color.Black, StringAlignment.Near, x, y, w, h);
            x = Settings.MarginLeft + w;
            DrawString(ParseText(Settings.FooterBottomMiddle), Settings.FooterFont, Color.Black, StringAlignment.Center, x, y, w, h);
            x = Settings.MarginLeft + 2 * w;
            DrawString(ParseText(Settings.FooterBottomRight), Settings.FooterFont, Color.Black, StringAlignment.Far, x, y, w, h);
            
            y += h;
            x = Settings.MarginLeft;
            w = PrintableArea.Width;
            h = Settings.FooterImageHeight;
            if (!Options.NoLogos){
                if (h > 0)
                {
                    DrawImage(Settings.FooterImage, x, y, w, h);
                }
                y += h;
            }

            return y;
        }
        
        /// <summary>
        /// Replaces each %key% token for the keys present at call time. On a fresh report the
        /// header is drawn before page and pages exist, so those tokens are replaced only in
        /// footers. Example: "Page %page% of %pages%" becomes "Page 2 of 3" on the second of three
        /// pages.
        /// </summary>
        private string ParseText(string text)
        {
			foreach (KeyValuePair<string, string> placeholder in placeholders)
            {
                if (text.Contains("%" + placeholder.Key + "%"))
                {
                    text = text.Replace("%" + placeholder.Key + "%", placeholder.Value);
                }
            }

            return text;
        }

        #region generic
        
        // in millimeter
        public static float mm2point(float mm)
        {
            // One point is 1/72 inch, about 0.3528 mm, so 10 mm becomes about 28.35 points.
            return (float)(((mm / 0.352777778)));
        }

        public static float point2mm(float point)
        {
            // Inverse of mm2point; used to turn the PDF page size into millimetres.
            return (float)((point * 0.352777778));
        }

        public static PointF point2mm(PointF point)
        {
            return new PointF((float)((point.X * 0.352777778)), (float)((point.Y * 0.352777778)));
        }

        // low level pdf functions in mm positions
        public void DrawLine(Color color, float strength, float x1, float y1, float x2, float y2)
        {
            // Coordinates are millimetres converted before drawing; strength reaches the Pen
            // unchanged.
            pdf.DrawLine(new Pen(color, strength), mm2point(x1), mm2point(y1), mm2point(x2), mm2point(y2));
        }

        public void DrawRectangle(Color color, float strength, float x1, float y1, float w, float h)
        {
            pdf.DrawRectangle(new Pen(color, strength), new RectangleF(mm2point(x1), mm2point(y1), mm2point(w), mm2point(h)));
        }

        public void FillRectangle(Color c, float x, float y, float w, float h)
        {
            pdf.FillRectangle(new SolidBrush(c), new RectangleF(mm2point(x), mm2point(y), mm2point(w), mm2point(h)));
        }

        public void RoundedRectangle(Color c, float x, float y, float w, float h)
        {
            // The corner size of 4 by 4 is passed as is, not converted from millimetres.
            pdf.FillRectangle(new SolidBrush(c), new RectangleF(mm2point(x), mm2point(y), mm2point(w), mm2point(h)), new SizeF(4, 4));
        }

        public void RoundedRectangleSmaller(Color c, float x, float y, float w, float h)
        {
            pdf.FillRectangle(new SolidBrush(c), new RectangleF(mm2point(x), mm2point(y), mm2point(w), mm2point(h)), new SizeF(2, 2));
        }

        public void DrawString(string text, Font f, Color c, StringAlignment alignment, float x, float y, float w, float h)
        {
            // Alignment is written into the shared StringFormat before every draw, so no call
            // inherits an earlier alignment.
            this.sf.Alignment = alignment;
            pdf.DrawString(text, f, new SolidBrush(c), new RectangleF(mm2point(x), mm2point(y), mm2point(w), mm2point(h)), sf);
        }
        
        public void DrawString(string text, Font f, Color c, StringAlignment alignment, float x, float y, float w, float h, FontStyle style)
        {
            this.sf.Alignment = alignment;
            // Builds a new Font from f with the given style for this single string.
            Font font = new Font(f, style);
            pdf.DrawString(text, font, new SolidBrush(c), new RectangleF(mm2point(x), mm2point(y), mm2point(w), mm2point(h)), sf);
        }

        public void DrawImage(Image image, float x, float y, float w, float h)
        {
            // Images of one pixel or less in either dimension are skipped; others are scaled to
            // fit and centred in the box.
            if (image.Width > 1 && image.Height > 1){
                pdf.DrawImage(image, new RectangleF(mm2point(x), mm2point(y), mm2point(w), mm2point(h)), ContentAlignment.MiddleCenter, ImageSizeModeEnum.Scale);
            }
        }

        /// <summary>
        /// Returns originalFont if the text, wrapped to the available width, fits both dimensions.
        /// Otherwise it tries whole sizes from the original size down to 1, in pixel units, and
        /// returns the first whose measured height, rounded to an integer, is strictly below the
        /// available height; width serves only as the wrap width. Example: size 12 in a box 10 high
        /// tries 12, 11, 10 and so on, and a 1-pixel font comes back if none passes.
        /// </summary>
        public Font GetAdjustedFont(string text, Font originalFont, SizeF availableSize)
        {
            SizeF txtSize = pdf.MeasureString(text, originalFont, availableSize.Width);
            
            if (txtSize.Width <= availableSize.Width && txtSize.Height <= availableSize.Height){
                return originalFont;
            }
            
            for(int i = ((int)originalFont.Size); i>=1 ; --i) {
                Font testFont = new Font(originalFont.Name, (float)i, originalFont.Style, GraphicsUnit.Pixel);
                
                txtSize = pdf.MeasureString(text, testFont, availableSize.Width);
                if (availableSize.Height > Convert.ToInt32(txtSize.Height)) {
                    return testFont;
                }
            }

            return new Font(originalFont.Name, 1.0f, originalFont.Style, GraphicsUnit.Pixel);
        }

        public void AddBookmark(int level, string text, float y)
        {
            // y is handed to the bookmark call as given, without mm2point conversion.
            pdf.AddBookmark(text, level, y);
        }

        #endregion
    }

    /// <summary>
    /// Thrown by PrintPdf when starting the saved file fails; the original exception is not
    /// attached.
    /// </summary>
    public class UnableToOpenFileException : Exception
    {
        public UnableToOpenFileException()
        {
        }
    }
}
