/*
 * Paginates a list of ContentPresenter elements onto fixed pages. Each page's ElementsPart is
 * filled from a queue until the next element would overflow the available height. The latest
 * column header is repeated on continuation pages, and the pre- and post-elements are copied onto
 * every page. Helper methods create the marker element kinds and assemble row templates in grids.
 * columnIndices keeps the next column index for each grid, so NewRow or the first AddColumn on an
 * empty grid must register a grid before columns are placed in it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace evdaro.ReportsWpf
{
	public class Report : DocumentBase
	{
		/// <summary>
		/// Instantiated for each page with its page number and ReportSettings; derived classes may
		/// set another type with the same constructor.
		/// </summary>
		protected Type pageSettingsType;
		private List<ContentPresenter> elements;
		private Dictionary<Grid, int> columnIndices = new Dictionary<Grid, int>();

		public Report(ReportSettingsBase reportSettings, ResourceDictionary resourceDictionary)
			: base(reportSettings, resourceDictionary)
		{
			ReportSettings = reportSettings;
			this.resourceDictionary = resourceDictionary;
			pageSettingsType = typeof(PageSettingsBase);
		}

		/// <summary>
		/// type must be a ContentControl whose Content is a Grid containing ItemsControls named
		/// ElementsPart, PreElementsPart and PostElementsPart. At least one page is always built,
		/// even for an empty list. Elements are placed as they are, while pre- and post-elements
		/// are copied for each page.
		/// </summary>
		public FixedDocument GenerateReport(Type type, List<ContentPresenter> elements, List<ContentPresenter> preElements = null, List<ContentPresenter> postElements = null)
		{
			this.elements = elements;
			Document = new FixedDocument();
			Size paperSize = ReportSettings.GetPaperSize();
			landscape = ReportSettings.Landscape;
			Document.DocumentPaginator.PageSize = paperSize;

			Queue<ContentPresenter> queue = new Queue<ContentPresenter>(elements);

			List<PageSettingsBase> pageSettingsList = new List<PageSettingsBase>();

			int pageNumber = 1;

			bool pagePresented = false;

			ColumnHeaderElement columnHeaderElement = null;

			while (!pagePresented)
			{
				PageContent pageContent = new PageContent();
				Document.Pages.Add(pageContent);

				FixedPage fixedPage = new FixedPage();
				pageContent.Child = fixedPage;

				ContentControl pageTemplate = (Activator.CreateInstance(type) as ContentControl);
				fixedPage.Children.Add(pageTemplate);
				Grid grid = pageTemplate.Content as Grid;
				ItemsControl elementsPart = grid.FindName("ElementsPart") as ItemsControl;

				ItemsControl preElementsPart = grid.FindName("PreElementsPart") as ItemsControl;
				ItemsControl postElementsPart = grid.FindName("PostElementsPart") as ItemsControl;

				PageSettingsBase pageSettings = (PageSettingsBase)Activator.CreateInstance(pageSettingsType, pageNumber, ReportSettings);
				pageSettingsList.Add(pageSettings);
				fixedPage.DataContext = pageSettings;

				pageTemplate.Width = Document.DocumentPaginator.PageSize.Width;
				pageTemplate.Height = Document.DocumentPaginator.PageSize.Height;

				// Layout before filling gives ElementsPart a measured width for the elements.
				fixedPage.Measure(paperSize);
				fixedPage.Arrange(new Rect(new Point(), paperSize));
				fixedPage.UpdateLayout();

				double currentHeight = 0;
				bool rowPlaced = false;

				// Test if next element is a columnHeaderElement. If not, repeat columnHeaderElement from previous page, if it exists
				if (columnHeaderElement != null && (queue.Count == 0 || !(queue.Peek() is ColumnHeaderElement)))
				{
					ColumnHeaderElement columnHeader = GetColumnHeaderElement(columnHeaderElement.ContentTemplate);
					// Measured at the part's width with unbounded height to get its natural
					// height; this height counts toward the page but does not set rowPlaced.
					columnHeader.Measure(new Size(elementsPart.ActualWidth, double.PositiveInfinity));
					Size desiredSize = columnHeader.DesiredSize;
					double elementHeight = Math.Ceiling(desiredSize.Height);
					currentHeight += elementHeight;
					elementsPart.Items.Add(columnHeader);
				}

				if (preElements != null)
				{
					foreach (ContentPresenter contentPresenter in preElements)
					{
						preElementsPart.Items.Add(new ContentPresenter { Content = contentPresenter.Content, ContentTemplate = contentPresenter.ContentTemplate });
					}
				}
				if (postElements != null)
				{
					foreach (ContentPresenter contentPresenter in postElements)
					{
						postElementsPart.Items.Add(new ContentPresenter { Content = contentPresenter.Content, ContentTemplate = contentPresenter.ContentTemplate });
					}
				}
				
				// Laid out again after the pre- and post-elements are added, so ActualHeight
				// reflects the space they leave for rows.
				fixedPage.UpdateLayout();

				if (elementsPart.ActualHeight == 0)
				{
					MessageBox.Show("Please check margin and other page settings, as there is no height available at all for rows!", "Attention", MessageBoxButton.OK, MessageBoxImage.Error);
					return Document;
				}

				while (queue.Count > 0)
				{
					ContentPresenter contentPresenter = queue.Peek();
					if (contentPresenter is PageBreakElement)
					{
						// Dequeue pagebreakelement
						queue.Dequeue();
						// A break only starts a new page once a column header has been seen and
						// the page already holds items; otherwise it is simply dropped.
						if (elementsPart.Items.Count > 0 && columnHeaderElement != null)
						{
							// Move on to next page
							break;
						}
						continue;
					}

					if(contentPresenter is ColumnHeaderElement)
					{
						// Remembered so later pages without their own header repeat it.
						columnHeaderElement = contentPresenter as ColumnHeaderElement;
					}

					contentPresenter.Measure(new Size(elementsPart.ActualWidth, double.PositiveInfinity));
					Size desiredSize = contentPresenter.DesiredSize;

					// Rounding up keeps fractional heights from adding up to too little. Example:
					// with 500 available and 480 used, a row 20.4 high counts as 21, and since 501
					// > 500 it goes to the next page, unless it would be the first row there.
					double elementHeight = Math.Ceiling(desiredSize.Height);
					// Test for page overflow
					if (!rowPlaced || currentHeight + elementHeight <= elementsPart.ActualHeight)
					{
						// Add row
						elementsPart.Items.Add(contentPresenter);
						currentHeight += elementHeight;
						queue.Dequeue();
						rowPlaced = true;
					}
					else
					{
						// Move on to next page
						break;
					}
				}

				pageNumber++;

				// An element taller than an empty page is still placed as the first row of its page,
				// where it is clipped.
				if (queue.Count == 0)
				{
					pagePresented = true;
				}
			}

			// Total page count is only known now that the queue is empty.
			foreach (PageSettingsBase pageSetting in pageSettingsList)
			{
				pageSetting.Pages = Document.Pages.Count;
			}

			return Document;
		}

		/// <summary>
		/// Get a Group
		/// </summary>
		public GroupElement GetGroupElement(object content, DataTemplate dataTemplate)
		{
			return new GroupElement { Content = content, ContentTemplate = dataTemplate };
		}

		/// <summary>
		/// Get a columnheader
		/// </summary>
		public ColumnHeaderElement GetColumnHeaderElement(DataTemplate dataTemplate)
		{
			// There is no data item; GenerateReport builds a fresh header from the same template
			// for each continuation page.
			return new ColumnHeaderElement { Content = null, ContentTemplate = dataTemplate };
		}

		/// <summary>
		/// Get a row
		/// </summary>
		public RowElement GetRowElement(object content, DataTemplate dataTemplate)
		{
			return new RowElement { Content = content, ContentTemplate = dataTemplate };
		}

		/// <summary>
		/// Get a spacer
		/// </summary>
		public ContentPresenter GetSpacerElement(DataTemplate dataTemplate)
		{
			return new SpacerElement { ContentTemplate = dataTemplate };
		}

		/// <summary>
		/// Adds two row definitions and restarts column numbering, so the next AddColumn calls fill
		/// the last of these rows from column 0.
		/// </summary>
		public void NewRow(Grid grid)
		{
			grid.RowDefinitions.Add(new RowDefinition());
			grid.RowDefinitions.Add(new RowDefinition());
			columnIndices[grid] = 0;
		}

		/// <summary>
		/// Appends a column definition and puts columnElement in it, on the grid's last row (row 0
		/// if there are none). An empty or unparsable width keeps the default star width. Non-star
		/// columns join sharedSizeGroup with its dots removed, since SharedSizeGroup names may not
		/// contain dots. Example: after NewRow, three calls place elements in columns 0, 1 and 2.
		/// </summary>
		public void AddColumn(Grid grid, FrameworkElement columnElement, string width, string sharedSizeGroup)
		{
			if (grid.ColumnDefinitions.Count == 0)
			{
				columnIndices[grid] = 0;
			}
			ColumnDefinition columnDefinition = new ColumnDefinition();
			if (!string.IsNullOrEmpty(width))
			{
				try
				{
					columnDefinition.Width = (GridLength)lengthConverter.ConvertFromString(width);
				}
				catch (Exception)
				{
				}
			}

			if (!columnDefinition.Width.IsStar)
			{
				columnDefinition.SharedSizeGroup = sharedSizeGroup.Replace(".", "");
			}
			grid.ColumnDefinitions.Add(columnDefinition);

			columnElement.SetValue(Grid.ColumnProperty, columnIndices[grid]);
			columnElement.SetValue(Grid.RowProperty, grid.RowDefinitions.Count > 0 ? grid.RowDefinitions.Count - 1 : 0);
			grid.Children.Add(columnElement);
			columnIndices[grid]++;
		}

		/// <summary>
		/// The column is collapsed to zero pixels; its elements stay in the grid.
		/// </summary>
		public void HideColumn(Grid grid, int columnIndex)
		{
			grid.ColumnDefinitions[columnIndex].Width = new GridLength(0, GridUnitType.Pixel);
		}
	}
}
