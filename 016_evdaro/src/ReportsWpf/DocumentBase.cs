/*
 * Builds WPF fixed-page documents from page templates and sends them to preview, a printer, a PDF
 * print queue or an XPS file. GenerateDocument creates one page per content element. Each page
 * gets an instance of the page template type and a page settings object created by reflection.
 * Once all pages exist, each page settings object is told the total page count. The output methods
 * read Document and the landscape flag, so a generate method must run before them. Static and
 * instance helpers wrap content in ContentPresenters, load templates from the resource dictionary
 * and turn element trees back into DataTemplates through a XAML round trip.
 */
using evdaro.Assorted;
using evdaro.ReportsWpf.Export;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Printing.Interop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace evdaro.ReportsWpf
{
	/// <summary>
	/// Holds the generated document and the settings that the generation, preview and output
	/// methods share; Document stays null until a generate method has run.
	/// </summary>
	public class DocumentBase
	{
		/// <summary>
		/// Orientation used by the print and export tickets; generation sets it from
		/// ReportSettings.Landscape.
		/// </summary>
		protected bool landscape = false;
		/// <summary>
		/// Parses width strings such as "Auto", "*" or "120" into GridLength values for derived
		/// classes.
		/// </summary>
		protected GridLengthConverter lengthConverter = new GridLengthConverter();

		public FixedDocument Document;
		public ReportSettingsBase ReportSettings;
		protected ResourceDictionary resourceDictionary;
		public ExcelExportHandler ExportToExcel;

		public DocumentBase(ReportSettingsBase reportSettings, ResourceDictionary resourceDictionary)
		{
			ReportSettings = reportSettings;
			this.resourceDictionary = resourceDictionary;
		}

		/// <summary>
		/// Builds one page per element, in order, so three elements give pages 1 to 3 and an empty
		/// list gives no pages. type must be a ContentControl whose Content is a Grid holding a
		/// ContentControl named ContentPart. pageSettingsType needs a constructor taking an int and
		/// a ReportSettingsBase.
		/// </summary>
		public FixedDocument GenerateDocument(Type type, List<FrameworkElement> pageContents, Type pageSettingsType, bool landscape)
		{
			this.landscape = landscape;
			Document = new FixedDocument();
			Size paperSize = ReportSettings.GetPaperSize();
			this.landscape = ReportSettings.Landscape;
			Document.DocumentPaginator.PageSize = paperSize;

			int pageNumber = 1;
			Queue<FrameworkElement> queue = new Queue<FrameworkElement>(pageContents);

			List<PageSettingsBase> pageSettingsList = new List<PageSettingsBase>();

			while (queue.Count > 0)
			{
				PageContent pageContent = new PageContent();
				FixedPage fixedPage = new FixedPage();

				ContentControl pageTemplate = (Activator.CreateInstance(type) as ContentControl);

				ContentControl contentPart = (pageTemplate.Content as Grid).FindName("ContentPart") as ContentControl;

				fixedPage.Children.Add(pageTemplate);
				pageContent.Child = fixedPage;
				Document.Pages.Add(pageContent);
				// Page numbers start at 1; Pages is filled in after the loop, because the total is
				// only known once every page exists.
				PageSettingsBase pageSettings = (PageSettingsBase)Activator.CreateInstance(pageSettingsType, pageNumber, ReportSettings);
				pageSettingsList.Add(pageSettings);
				fixedPage.DataContext = pageSettings;

				pageTemplate.Width = Document.DocumentPaginator.PageSize.Width;
				pageTemplate.Height = Document.DocumentPaginator.PageSize.Height;

				// The page is laid out at paper size before its element is inserted, so the
				// template's parts have their measured sizes.
				fixedPage.Measure(paperSize);
				fixedPage.Arrange(new Rect(new Point(), paperSize));
				fixedPage.UpdateLayout();

				double pageContentHeight = contentPart.ActualHeight;

				contentPart.Content = queue.Dequeue();
				pageNumber++;
			}
			// Second pass gives every page the final count, so templates bound to it can show the
			// total.
			foreach (PageSettingsBase pageSetting in pageSettingsList)
			{
				pageSetting.Pages = Document.Pages.Count;
			}

			return Document;
		}

		public void ShowPreview(bool isExecutedOnSeperateThread)
		{
			PreviewWindow previewWindow = new PreviewWindow(this, isExecutedOnSeperateThread);
			previewWindow.Title = !string.IsNullOrEmpty(ReportSettings.Title) ? ReportSettings.Title : "Unknown report";
			previewWindow.Show();
		}

		public void ShowPreview()
		{
			ShowPreview(false);
		}

		public void PrintDocument()
		{
			PrintDocument(Document, "New print job", new PrintTicket { PageOrientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait });
		}

		/// <summary>
		/// Prints nothing if the dialog is cancelled. The caller's ticket is first merged over the
		/// queue default, then the dialog's ticket over that result, so choices made in the dialog
		/// take precedence over the caller's.
		/// </summary>
		public static void PrintDocument(FixedDocument document, string jobName, PrintTicket printTicket)
		{
			PrintDialog printDialog = new PrintDialog();
			if (printDialog.ShowDialog() == true)
			{
				printTicket = printDialog.PrintQueue.MergeAndValidatePrintTicket(printDialog.PrintQueue.DefaultPrintTicket, printTicket).ValidatedPrintTicket;
				printTicket = printDialog.PrintQueue.MergeAndValidatePrintTicket(printTicket, printDialog.PrintTicket).ValidatedPrintTicket;
				printDialog.PrintQueue.CurrentJobSettings.Description = jobName;
				XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printDialog.PrintQueue);
				xpsDocumentWriter.Write(document, printTicket);
			}
		}

		public void PrintDocumentToPdf()
		{
			// The file name comes from ReportSettings.FileName via ToSafeFilename with "noname"
			// and '_'; the ticket also carries the media size from the settings.
			PrintDocumentToPdf(Document, ReportSettings.FileName.ToSafeFilename("noname", '_'), new PrintTicket { PageMediaSize = ReportSettings.GetPageMediaSize(), PageOrientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait });
		}

		/// <summary>
		/// Sends the job to the first queue whose name contains "pdf" in any letter case, is not
		/// pending deletion and does not start with "foxit". filename only becomes the job
		/// description, so where the file lands is up to that printer. If no queue matches, an
		/// error box is shown instead.
		/// </summary>
		public void PrintDocumentToPdf(FixedDocument document, string filename, PrintTicket printTicket)
		{
			if (string.IsNullOrEmpty(filename))
			{
				filename = "Report";
			}

			PrintServer printServer = new PrintServer();
			bool pdfPrinterPresent = false;

			foreach (PrintQueue printQueue in printServer.GetPrintQueues())
			{
				if (printQueue.Name.ToLower().Contains("pdf") && !printQueue.IsPendingDeletion && !printQueue.Name.ToLower().StartsWith("foxit"))  // Bullzip PDF printer has a Foxit printer driver
				{
					pdfPrinterPresent = true;
					// The caller's ticket overrides this queue's user ticket.
					printTicket = printQueue.MergeAndValidatePrintTicket(printQueue.UserPrintTicket, printTicket).ValidatedPrintTicket;
					printQueue.CurrentJobSettings.Description = filename;
					XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printQueue);
					xpsDocumentWriter.Write(document, printTicket);
					break;
				}
			}

			if (!pdfPrinterPresent)
			{
				MessageBox.Show("No pdf printer found." + System.Environment.NewLine + "Pdf printer needs to have 'pdf' in its print name in order to be recognized.", "Attention", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		internal void PrintDocumentToXps(string filename)
		{
			PrintDocumentToXps(Document, filename, new PrintTicket { PageOrientation = landscape ? PageOrientation.Landscape : PageOrientation.Portrait });
		}

		/// <summary>
		/// Writes the paginated document to an XPS package at filename with maximum compression;
		/// closing the package afterwards completes the file.
		/// </summary>
		public void PrintDocumentToXps(FixedDocument document, string filename, PrintTicket printTicket)
		{
			XpsDocument xpsDocument = new XpsDocument(filename, FileAccess.Write, CompressionOption.Maximum);
			XpsDocumentWriter xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
			xpsDocumentWriter.Write(document.DocumentPaginator, printTicket);
			xpsDocument.Close();
		}

		/// <summary>
		/// Gathers media sizes from every queue on the local print server, keeping the first entry
		/// for each PageMediaSizeName, and returns them sorted by name. If two printers both offer
		/// the same name, that size is listed once.
		/// </summary>
		public static List<PageMediaSize> GetPaperSizes()
		{
			List<PageMediaSize> pageSizes = new List<PageMediaSize>();
			PrintServer printServer = new PrintServer();
			foreach (PrintQueue printQueue in printServer.GetPrintQueues())
			{
				foreach (PageMediaSize pageSize in printQueue.GetPrintCapabilities().PageMediaSizeCapability)
				{
					if (pageSizes.FirstOrDefault(p => p.PageMediaSizeName == pageSize.PageMediaSizeName) == null)
					{
						pageSizes.Add(pageSize);
					}
				}
			}
			pageSizes = pageSizes.OrderBy(p => p.PageMediaSizeName).ToList();
			return pageSizes;
		}

		/// <summary>
		/// Renders content through dataTemplate; a null template throws instead of producing an
		/// empty presenter.
		/// </summary>
		public ContentPresenter GetElement(object content, DataTemplate dataTemplate)
		{
			if (dataTemplate is null)
			{
				throw new ArgumentNullException("Datatemplate must not be null");
			}
			return new ContentPresenter { Content = content, ContentTemplate = dataTemplate };
		}

		/// <summary>
		/// Report.GenerateReport treats this marker as a page break rather than as a row.
		/// </summary>
		public ContentPresenter GetPageBreakElement()
		{
			return new PageBreakElement();
		}

		/// <summary>
		/// Each call loads a fresh copy of the template stored under dataTemplateKey and returns
		/// its root together with the element named "Grid" inside it, or null for grid if no
		/// element has that name.
		/// </summary>
		public void ExtractContentFromDataTemplate(string dataTemplateKey, out FrameworkElement content, out Grid grid)
		{
			DataTemplate dataTemplate = resourceDictionary[dataTemplateKey] as DataTemplate;
			content = dataTemplate.LoadContent() as FrameworkElement;
			grid = content.FindName("Grid") as Grid;
		}

		/// <summary>
		/// Serializes content to XAML and wraps it in a DataTemplate that uses the WPF presentation
		/// namespace, so an element tree built in code can be reused as a template.
		/// </summary>
		public static DataTemplate ConstructDataTemplateFromContent(FrameworkElement content)
		{
			return XamlReader.Parse("<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + XamlWriter.Save(content) + "</DataTemplate>") as DataTemplate;
		}

		/// <summary>
		/// Same as above, but the replacement runs as plain text over the whole markup before
		/// parsing, so it can change any name, path or value in it.
		/// </summary>
		public static DataTemplate ConstructDataTemplateFromContent(FrameworkElement content, string stringToReplace, string stringForReplace)
		{
			return XamlReader.Parse(("<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + XamlWriter.Save(content) + "</DataTemplate>").Replace(stringToReplace, stringForReplace)) as DataTemplate;
		}
	}

	/// <summary>
	/// These marker subclasses add no behaviour; only their types tell the paginator how to treat
	/// an element.
	/// </summary>
	public class PageBreakElement : ContentPresenter
	{
	}
	public class SpacerElement : ContentPresenter
	{
	}
	public class GroupElement : ContentPresenter
	{
	}
	public class RowElement : ContentPresenter
	{
	}
	public class ColumnHeaderElement : ContentPresenter
	{
	}
}
