// Stand-in for ComponentOne C1Pdf (C1.C1Pdf): draws pages with System.Drawing-style calls in points
// and hands the drawing on to PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace C1.C1Pdf
{
    public enum FontTypeEnum { Embedded }
    public enum ImageQualityEnum { High }
    public enum CompressionEnum { BestCompression }
    public enum ImageSizeModeEnum { Scale }

    public class C1PdfDocument
    {
        readonly PdfDocument doc = new PdfDocument();
        XGraphics gfx;
        int gfxPage = -1;

        static C1PdfDocument()
        {
            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            GlobalFontSettings.FallbackFontResolver = new FontFiles();
        }

        public C1PdfDocument(PaperKind paperKind, bool landscape)
        {
            var size = PdfSharp.PageSizeConverter.ToSize(Enum.TryParse(paperKind.ToString(), out PdfSharp.PageSize ps) ? ps : PdfSharp.PageSize.A4);
            PageSize = landscape ? new SizeF((float)size.Height, (float)size.Width) : new SizeF((float)size.Width, (float)size.Height);
            Pages = new PageCollection(this);
            NewPage();
        }

        public FontTypeEnum FontType { get; set; }
        public ImageQualityEnum ImageQuality { get; set; }
        public CompressionEnum Compression { get => CompressionEnum.BestCompression; set => doc.Options.CompressContentStreams = true; }
        public PdfDocumentInformation DocumentInfo => doc.Info;
        public PdfViewerPreferences ViewerPreferences => doc.ViewerPreferences;
        /// <summary>Page size in points.</summary>
        public SizeF PageSize { get; }
        public PageCollection Pages { get; }
        public int CurrentPage { get; set; }

        public void NewPage()
        {
            var page = doc.AddPage();
            page.Width = XUnit.FromPoint(PageSize.Width);
            page.Height = XUnit.FromPoint(PageSize.Height);
            CurrentPage = doc.PageCount - 1;
        }

        // One graphics object at a time; a page drawn on again later gets its content appended.
        XGraphics G
        {
            get
            {
                if (gfx == null || gfxPage != CurrentPage)
                {
                    gfx?.Dispose();
                    gfx = XGraphics.FromPdfPage(doc.Pages[CurrentPage], XGraphicsPdfPageOptions.Append);
                    gfxPage = CurrentPage;
                }
                return gfx;
            }
        }

        void EndDrawing()
        {
            gfx?.Dispose();
            gfx = null;
        }

        internal int PageCountInternal => doc.PageCount;

        internal void ClearPages()
        {
            EndDrawing();
            while (doc.PageCount > 0) doc.Pages.RemoveAt(0);
            CurrentPage = 0;
        }

        static XColor ToX(Color c) => XColor.FromArgb(c.ToArgb());
        static XBrush ToX(Brush b) => new XSolidBrush(ToX(b is SolidBrush sb ? sb.Color : Color.Black));
        static XPen ToX(Pen p) => new XPen(ToX(p.Color), p.Width);
        static XRect ToX(RectangleF r) => new XRect(r.X, r.Y, r.Width, r.Height);
        static XFont ToX(Font f) => new XFont(f.Name, f.SizeInPoints, (XFontStyleEx)(int)f.Style);

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2) => G.DrawLine(ToX(pen), x1, y1, x2, y2);
        public void DrawRectangle(Pen pen, RectangleF rc) => G.DrawRectangle(ToX(pen), ToX(rc));
        public void FillRectangle(Brush brush, RectangleF rc) => G.DrawRectangle(ToX(brush), ToX(rc));
        public void FillRectangle(Brush brush, RectangleF rc, SizeF corners) => G.DrawRoundedRectangle(ToX(brush), ToX(rc), new XSize(corners.Width, corners.Height));

        public void DrawString(string text, Font font, Brush brush, RectangleF rc, StringFormat sf)
        {
            var format = new XStringFormat { Alignment = (XStringAlignment)(int)sf.Alignment, LineAlignment = (XLineAlignment)(int)sf.LineAlignment };
            G.DrawString(text ?? "", ToX(font), ToX(brush), ToX(rc), format);
        }

        /// <summary>Scales the image to fit the rectangle keeping its aspect ratio, placed by the alignment.</summary>
        public void DrawImage(Image image, RectangleF rc, ContentAlignment align, ImageSizeModeEnum mode)
        {
            var ms = new MemoryStream();
            image.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            var x = XImage.FromStream(ms);
            double scale = Math.Min(rc.Width / x.PointWidth, rc.Height / x.PointHeight), w = x.PointWidth * scale, h = x.PointHeight * scale;
            int a = (int)align;
            double fx = (a & 0x111) != 0 ? 0 : (a & 0x222) != 0 ? 0.5 : 1, fy = a < 0x10 ? 0 : a < 0x100 ? 0.5 : 1;
            G.DrawImage(x, rc.X + (rc.Width - w) * fx, rc.Y + (rc.Height - h) * fy, w, h);
        }

        /// <summary>Size of the text wrapped at word boundaries to the given width.</summary>
        public SizeF MeasureString(string text, Font font, float width)
        {
            var xf = ToX(font);
            var g = G;
            double lineHeight = xf.GetHeight(), maxWidth = 0;
            int lines = 0;
            foreach (var paragraph in (text ?? "").Split('\n'))
            {
                string line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && g.MeasureString(next, xf).Width > width)
                    {
                        maxWidth = Math.Max(maxWidth, g.MeasureString(line, xf).Width);
                        lines++;
                        next = word;
                    }
                    line = next;
                }
                maxWidth = Math.Max(maxWidth, g.MeasureString(line, xf).Width);
                lines++;
            }
            return new SizeF((float)maxWidth, (float)(lines * lineHeight));
        }

        /// <summary>Adds an outline entry to the current page; level 0 is the top level.</summary>
        public void AddBookmark(string text, int level, float y)
        {
            var outlines = doc.Outlines;
            for (int i = 0; i < level && outlines.Count > 0; i++) outlines = outlines[outlines.Count - 1].Outlines;
            var outline = outlines.Add(text, doc.Pages[CurrentPage]);
            outline.PageDestinationType = PdfPageDestinationType.Xyz;
            outline.Top = y;
        }

        public void Save(string fileName)
        {
            EndDrawing();
            doc.Save(fileName);
        }
    }

    public class PageCollection
    {
        readonly C1PdfDocument owner;
        internal PageCollection(C1PdfDocument owner) { this.owner = owner; }
        public int Count => owner.PageCountInternal;
        public void Clear() => owner.ClearPages();
    }

    /// <summary>Finds TrueType files by family name in the system font folders; unknown families fall back to DejaVu Sans or any font found.</summary>
    class FontFiles : IFontResolver
    {
        static readonly string[] files = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" }
            .Where(d => d != "" && Directory.Exists(d)).SelectMany(d => Directory.GetFiles(d, "*.ttf", SearchOption.AllDirectories)).ToArray();

        static string Key(string s) => s.Replace(" ", "").Replace("-", "").ToLowerInvariant();

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var key = Key(familyName);
            var candidates = files.Where(f => Key(Path.GetFileNameWithoutExtension(f)).StartsWith(key)).ToList();
            if (candidates.Count == 0) candidates = files.Where(f => Key(Path.GetFileNameWithoutExtension(f)).StartsWith("dejavusans")).ToList();
            if (candidates.Count == 0) candidates = files.ToList();
            if (candidates.Count == 0) return null;
            bool IsBold(string f) { var n = Key(Path.GetFileNameWithoutExtension(f)); return n.Contains("bold") || n.EndsWith("bd") || n.EndsWith("bi"); }
            bool IsItalic(string f) { var n = Key(Path.GetFileNameWithoutExtension(f)); return n.Contains("italic") || n.Contains("oblique") || n.EndsWith("i"); }
            var ordered = candidates.OrderBy(f => Path.GetFileName(f).Length).ToList();
            var exact = ordered.FirstOrDefault(f => IsBold(f) == bold && IsItalic(f) == italic);
            if (exact != null) return new FontResolverInfo(exact);
            var plain = ordered.FirstOrDefault(f => !IsBold(f) && !IsItalic(f)) ?? ordered[0];
            return new FontResolverInfo(plain, bold && !IsBold(plain), italic && !IsItalic(plain));
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
    }
}
