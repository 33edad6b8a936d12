namespace evdaro.Application.Reports
{
	using combit.ListLabel23;
	using evdaro.Assorted;
	using evdaro.Competition;
	using Microsoft.Win32;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Resources;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	/// <summary>
	/// Base class for defining, exporting, printing and viewing reports using <see cref="combit.ListLabel23"/>.
	/// </summary>
	public abstract partial class ListLabel
	{
		/// <summary>
		/// The ListLabel object.
		/// </summary>
		public combit.ListLabel23.ListLabel LL;
		private string projectFile = "";
		private LlProject projectType = LlProject.List;
		private string title = "";
		private bool showPrintOptions = false;
		private string exportFilename = "";
		private bool autoShowSelectFile;
		private ReportSettingsBase reportSettings;
		private FrameworkElement element;
		private EventHandler<RefreshEventArgs> refresh;
		private ResourceManager rm;
		protected OutputTypes outputType;
		private bool showReportPreview = true;

		/// <summary>
		/// Override to add any variables to the report.
		/// </summary>
		protected abstract void AddVariables();
		/// <summary>
		/// Override to add the data source to the report.
		/// </summary>
		protected abstract void AddDataSource();
		/// <summary>
		/// Sets the default export directory.
		/// </summary>
		protected abstract string ExportDirectory { get; }
		/// <summary>
		/// Title of the main window while the designer is shown.
		/// </summary>
		protected abstract string MainWindowDesignerTitle { get; }
		/// <summary>
		/// Title of the main window after the designer is closed.
		/// </summary>
		protected abstract string MainWindowTitle { get; }
		/// <summary>
		/// The default time precision to use when converting from <see cref="Competition.Time"/> to <see cref="string"/>.
		/// </summary>
		protected abstract Competition.Precision Precision { get; }
		/// <summary>
		/// The ApplicationName e.g. combit.
		/// </summary>
		protected abstract string ApplicationName { get; }

		/// <summary>
		/// The file to export. Leave empty to show file dialog when exporting.
		/// </summary>
		public string ProjectFile
		{
			get
			{
				return projectFile;
			}
			set
			{
				var x = value;
				projectFile = x;
				if (LL != null) LL.AutoProjectFile = x;
			}
		}
		/// <summary>
		/// Sets the output type i.e. report or label.
		/// </summary>
		public LlProject ProjectType
		{
			get
			{
				return projectType;
			}
			set
			{
				var x = value;
				projectType = x;
				if (LL != null) LL.AutoProjectType = x;
			}
		}
		/// <summary>
		/// The title of the report. Used when exporting to HTML and printing.
		/// If left empty, the filename without extension is used.
		/// </summary>
		public string Title
		{
			get
			{
				return (title == null) ? "" : title;
			}
			set
			{
				var x = value;
				title = x;
				if ((LL != null) && (!string.IsNullOrWhiteSpace(x))) LL.AutoDialogTitle = x;
			}
		}
		/// <summary>
		/// Sets whether to use the print dialog when printing.
		/// </summary>
		public bool ShowPrintOptions
		{
			get
			{
				return showPrintOptions;
			}
			set
			{
				var x = value;
				showPrintOptions = x;
				if (LL != null) LL.AutoShowPrintOptions = x;
			}
		}
		/// <summary>
		/// The filename to use when exporting. Leave empty to show the save as dialog. When exporting to multiple formats, the name will be appended to the file path e.g. result.pdf, result.xml etc.
		/// </summary>
		public string ExportFilename
		{
			get
			{
				return exportFilename;
			}
			set
			{
				this.SetExportFilename(value, null);
			}
		}
		/// <summary>
		/// Sets the filename to use when exporting. 
		/// </summary>
		/// <param name="filename">The filename to use when exporting. Leave empty to show the save as dialog. When exporting to multiple formats, the name will be appended to the file path e.g. result.pdf, result.xml etc.</param>
		/// <param name="ll">An optional alternative <see cref="combit.ListLabel23.ListLabel"/> object.</param>
		public void SetExportFilename(string filename, combit.ListLabel23.ListLabel ll = null)
		{
			// Every character that is invalid in a file name becomes an underscore, so
			// "Club/Results" is stored as "Club_Results". Any path separator is replaced too, so
			// the name always stays inside ExportDirectory.
			foreach (char c in Path.GetInvalidFileNameChars()) filename = filename.Replace(c, '_');
			exportFilename = filename;
			if (ll == null) ll = LL;
			// SaveAsPath is only pushed when a ListLabel object exists. An instance that is not
			// yet initialized just keeps the name, and ApplyStandardSettings passes it on later.
			if (ll != null) ll.Core.LlSetOptionString(LlOptionString.SaveAsPath, Path.Combine(ExportDirectory, filename));
		}
		/// <summary>
		/// If set to true and <see cref="ExportFilename"/> is empty, the save as dialog will appear when starting the export.
		/// </summary>
		public bool AutoShowSelectFile { get => autoShowSelectFile; set => autoShowSelectFile = value; }
		/// <summary>
		/// The report settings to use.
		/// </summary>
		public ReportSettingsBase ReportSettings { get => reportSettings; set => reportSettings = value; }
		/// <summary>
		/// Associate a view to the report output when printing or viewing. 
		/// </summary>
		public FrameworkElement Element { get => element; set => element = value; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ListLabel"/> class.
		/// </summary>
		/// <param name="projectFile">Path of the project file.</param>
		/// <param name="title">Optional title for the report. Defaults to the filename without extension.</param>
		/// <param name="exportFilename">Optional export filename.</param>
		/// <param name="element">If not null and viewing or printing, a <see cref="ContextMenu"/> for choosing the report output is added. </param>
		/// <param name="reportSettings">Optional Report Settings.</param>
		public ListLabel(string projectFile, string title = "", string exportFilename = "Report", FrameworkElement element = null, ReportSettingsBase reportSettings = null)
		{
			this.ProjectFile = projectFile;
			this.Title = title;
			this.SetExportFilename(exportFilename, null);
			this.ReportSettings = reportSettings;
			this.Element = element;
			if (element != null) this.AddContextMenu(element);
		}

		private void AddContextMenu(FrameworkElement e)
		{
			ContextMenu contextMenu = new ContextMenu();
			MenuItem printMenu = new MenuItem()
			{
				Header = Strings.ReportPrint,
			};
			printMenu.Click += new RoutedEventHandler(Print_Click);
			contextMenu.Items.Add(printMenu);
			MenuItem pdfMenu = new MenuItem()
			{
				Header = Strings.ReportPDF,
			};
			pdfMenu.Click += new RoutedEventHandler(PDF_Click);
			contextMenu.Items.Add(pdfMenu);
			contextMenu.Items.Add(new Separator());
			MenuItem designerMenu = new MenuItem()
			{
				Header = Strings.ReportDesignerNamePlural,
			};
			designerMenu.Click += new RoutedEventHandler(Designer_Click);
			contextMenu.Items.Add(designerMenu);
			e.ContextMenu = contextMenu;
			// On a Button the plain click opens the preview, while the context menu offers print,
			// PDF and the designer.
			if (e is Button)
			{
				(e as Button).Click += new RoutedEventHandler(PrintComi_Click);
			}
		}
		private void PDF_Click(object sender, RoutedEventArgs e)
		{
			this.Process(OutputTypes.ExportPdf);
		}
		private void PrintComi_Click(object sender, RoutedEventArgs e)
		{
			this.Process(OutputTypes.Preview);
		}
		private void Print_Click(object sender, RoutedEventArgs e)
		{
			this.Process(OutputTypes.Print);
		}
		private void Designer_Click(object sender, RoutedEventArgs e)
		{
			this.Process(OutputTypes.Designer);
		}
		/// <summary>
		/// Call this before adding report variables, so that it is initialized.
		/// </summary>
		public virtual void Initialize()
		{
			bool cancel = this.CancelInitialize();
			// LL is cleared first. When CancelInitialize returns true, LL stays null and Process
			// produces no output at all.
			this.LL = null;
			if (!cancel)
			{
				// ApplyStandardSettings creates LL, so it must run before variables, functions and
				// data sources are added to it.
				this.ApplyStandardSettings();
				this.AddVariables();
				this.AddDesignerFunctions(null);
				this.AddDataSource();
				// The standard variables are added after the subclass's data source, and the
				// translations come last.
				AddStandardVariables(LL.Variables);
				this.AddTranslations();
			}
		}
		/// <summary>
		/// Raised when an export has completed.
		/// </summary>
		public event EventHandler<RefreshEventArgs> Refresh
		{
			add
			{
				// The handler list is swapped with CompareExchange and retried until no other
				// thread has changed it in between. Adding and removing handlers needs no lock.
				EventHandler<RefreshEventArgs> exchangeValue;
				EventHandler<RefreshEventArgs> compareValue;
				do
				{
					compareValue = this.refresh;
					exchangeValue = (EventHandler<RefreshEventArgs>)Delegate.Combine(compareValue, value);
				} while (compareValue != System.Threading.Interlocked.CompareExchange(ref this.refresh, exchangeValue, compareValue));
			}
			remove
			{
				EventHandler<RefreshEventArgs> exchangeValue;
				EventHandler<RefreshEventArgs> compareValue;
				do
				{
					compareValue = this.refresh;
					exchangeValue = (EventHandler<RefreshEventArgs>)Delegate.Remove(compareValue, value);
				} while (compareValue != System.Threading.Interlocked.CompareExchange(ref this.refresh, exchangeValue, compareValue));
			}
		}
		private bool RaiseRefresh()
		{
			RefreshEventArgs e = new RefreshEventArgs(this, this.Element);
			this.refresh.OnEvent(this, e);
			return e.Cancel;
		}
		/// <summary>
		/// Override this to add translations via <see cref="AddTranslations(ResourceManager)"/>.
		/// </summary>
		protected virtual void AddTranslations() { }
		/// <summary>
		/// Translate the resources in <code>rm</code> by overriding the texts in the ListLabel object.
		/// The resource names must exactly match the resource names in the report designer.
		/// </summary>
		/// <param name="rm"><see cref="ResourceManager"/>.</param>
		protected void AddTranslations(ResourceManager rm)
		{
			this.rm = rm;
			bool isExtended = false;
			foreach (CultureInfo ci in SupportedCultures(rm))
			{
				// Once the invariant resources have been loaded as en-US, a specific en-US
				// resource set is skipped. It would otherwise add to the same language ID a second
				// time.
				if (string.Equals(ci.Name, "en-US") & isExtended)
				{
					continue;
				}
				CultureInfo culture = ci;
				// LCID 127 is the invariant culture, which has no List & Label language of its
				// own. Its neutral resources are therefore registered as en-US.
				if (ci.LCID == 127)
				{
					culture = CultureInfo.GetCultureInfo("en-US");
					isExtended = true;
				}
				int id = culture.LCID;
				LL.SetLanguageSettings(id);
				// Parent lookup is off, so each culture contributes only the entries of its own
				// resource set.
				foreach (DictionaryEntry entry in rm.GetResourceSet(ci, true, false))
				{
					// A failing entry is skipped so that the remaining translations are still
					// added.
					try
					{
						LL.AddTranslation(entry.Key.ToString(), entry.Value.ToString(), id);
					}
					catch (Exception)
					{
					}
				}
			}
		}
		private static List<CultureInfo> SupportedCultures(ResourceManager rm)
		{
			var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
			var cultures = new List<CultureInfo>();
			foreach (var ci in allCultures)
			{
				try
				{
					// Every culture known to the system is probed. The list holds only cultures
					// whose resource set exists without falling back to a parent.
					if (rm.GetResourceSet(ci, true, false) != null)
					{
						cultures.Add(ci);
					}
				}
				catch (CultureNotFoundException)
				{
					Trace.TraceError($"{ci.Name} culture not found in resources.");
				}
			}
			return cultures;
		}
		/// <summary>
		/// Called when initiallizing a new <see cref="combit.ListLabel23.ListLabel"/> instance if not null or a <see cref="combit.ListLabel23.ListLabel"/> instance is specified when adding an evaluate function. 
		/// </summary>
		/// <param name="ll">An alternative <see cref="combit.ListLabel23.ListLabel"/> object.</param>
		protected virtual void AddDesignerFunctions(combit.ListLabel23.ListLabel ll = null)
		{
            if (ll == null) ll = LL;
            this.AddCalculateText(ll);
            this.AddGetTextResource(ll);
		   this.AddToStringWithPrecision(ll);
             this.AddToStringFromInt(ll);
			this.AddColorFromRGB(ll);
		}

		private void AddCalculateText(combit.ListLabel23.ListLabel ll)
		{
			var function = new DesignerFunction
			{
				FunctionName = "text_calc",
				MinimalParameters = 1,
				MaximumParameters = 4,
			};
			function.Parameter1 = new DesignerFunctionParameter { Description = "formula", Type = LlParamType.String };
			function.Parameter2 = new DesignerFunctionParameter { Description = "a", Type = LlParamType.All };
			function.Parameter3 = new DesignerFunctionParameter { Description = "b", Type = LlParamType.All };
			function.Parameter4 = new DesignerFunctionParameter { Description = "c", Type = LlParamType.All };
			function.ResultType = LlParamType.String;

			function.EvaluateFunction+= new EvaluateFunctionHandler(EvaluateCalculateText);
			ll.DesignerFunctions.Add(function);
		}

        private void EvaluateCalculateText(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultType = LlParamType.String;
			if (this.rm != null)
            {
				string formula = e.Parameter1 as string;
				object[] varvalues = null;
				// The designer call has one to four arguments, so varvalues has zero to three
				// elements. With only a formula it stays null.
				if (e.ParameterCount > 1)
				{
					varvalues = new object[e.ParameterCount - 1];
					for (int i = 0; i < varvalues.Length; i++)
					{
						object item = null;
						switch (i)
						{
							case 0:
								item = e.Parameter2;
								break;
							case 1:
								item = e.Parameter3;
								break;
							case 2:
								item = e.Parameter4;
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
						varvalues[i] = item;
					}
				}
				// When the function is called before AddTranslations has set rm, the designer
				// shows a fixed notice instead of a text.
				e.ResultValue = evdaro.Localization.WpfLocalization.GetText(rm, formula, varvalues);
				return;
			}
			else
			{
				e.ResultValue = "text resource not defined";
			}
		}

		private void AddGetTextResource(combit.ListLabel23.ListLabel ll)
		{
			var function = new DesignerFunction
			{
				FunctionName = "text_getresource",
				Description = "Get multi language text resource (set by ll_settextresource in VB/Dot NET)",
				MinimalParameters = 1,
				MaximumParameters = 4,
			};
			function.Parameter1 = new DesignerFunctionParameter { Description = "formula", Type = LlParamType.String };
			function.Parameter2 = new DesignerFunctionParameter { Description = "a", Type = LlParamType.All };
			function.Parameter3 = new DesignerFunctionParameter { Description = "b", Type = LlParamType.All };
			function.Parameter4 = new DesignerFunctionParameter { Description = "c", Type = LlParamType.All };
			function.ResultType = LlParamType.String;

			function.EvaluateFunction+= new EvaluateFunctionHandler(EvaluateGetTextResource);
			ll.DesignerFunctions.Add(function);
		}

        private void EvaluateGetTextResource(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultType = LlParamType.String;
			bool useOptional = true;
			if (this.rm != null)
			{
				string resource = e.Parameter1 as string;
				object[] varvalues = null;
				if (e.ParameterCount > 1)
				{
					varvalues = new object[e.ParameterCount - 1];
					for (int i = 0; i < varvalues.Length; i++)
					{
						object item = null;
						switch (i)
						{
							case 0:
								item = e.Parameter2;
								break;
							case 1:
								item = e.Parameter3;
								break;
							case 2:
								item = e.Parameter4;
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
						varvalues[i] = item;
						// A blank string argument suppresses the whole text. A template can then
						// hide a sentence whose placeholder would be empty.
						if (item is string && string.IsNullOrWhiteSpace(item as string))
							useOptional = false;
					}
				}
				e.ResultValue = useOptional ? evdaro.Localization.WpfLocalization.GetText(rm, resource, varvalues) : "";
				return;
			}
			else
			{
				e.ResultValue = "text resource not defined";
			}
		}
       
		private void AddToStringWithPrecision(combit.ListLabel23.ListLabel ll)
		{
			var function = new DesignerFunction
			{
				FunctionName = "time_tostring",
				MinimalParameters = 1,
				MaximumParameters = 3,
			};
			function.Parameter1 = new DesignerFunctionParameter("time") { Type = LlParamType.Double };
			function.Parameter2 = new DesignerFunctionParameter("force_day") { Type = LlParamType.Bool };
			function.Parameter3 = new DesignerFunctionParameter("precision") { Type = LlParamType.Double };
			function.ResultType = LlParamType.String;

			function.EvaluateFunction+= new EvaluateFunctionHandler(EvaluateToStringWithPrecision);
			ll.DesignerFunctions.Add(function);
		}

        private void EvaluateToStringWithPrecision(object sender, EvaluateFunctionEventArgs e)
		{
			// The designer passes a double, which is truncated toward zero before it is read as a
			// raw Time at ten-thousandths precision. A raw value of 0 prints as an empty string.
			int time = (int)(double)(e.Parameter1);
			bool forceDay = true;
			// Unlike time_frominttostring, this function forces the day part by default and passes
			// that flag on to ToString.
			if (e.Parameter2 != null) forceDay = (bool)e.Parameter2;
			Precision precision = this.Precision;
			if (e.Parameter3 != null)
			{
				int prec = (int)(double)(e.Parameter3);
				// Only precision values from 0 to 4 are used. Any other value falls back to the
				// report's default Precision.
				if (prec >= 0 && prec <= 4) precision = (Precision)prec;
			}
			Time t = new Time(time, Precision.TenThousands);
			e.ResultType = LlParamType.String;
			e.ResultValue = time != 0 ? t.ToString(precision, forceDay) : "";
		}

		private void AddToStringFromInt(combit.ListLabel23.ListLabel ll)
		{
			var function = new DesignerFunction
			{
				FunctionName = "time_frominttostring",
				MinimalParameters = 1,
				MaximumParameters = 3,
			};
			function.Parameter1 = new DesignerFunctionParameter("time") { Type = LlParamType.Double };
			function.Parameter2 = new DesignerFunctionParameter("force_day") { Type = LlParamType.Bool };
			function.Parameter3 = new DesignerFunctionParameter("precision") { Type = LlParamType.Double };
			function.ResultType = LlParamType.String;

			function.EvaluateFunction += new EvaluateFunctionHandler(EvaluateToStringFromInt);
			ll.DesignerFunctions.Add(function);
		}

        private void EvaluateToStringFromInt(object sender, EvaluateFunctionEventArgs e)
        {
			int time = (int)(double)(e.Parameter1);
			bool forceDay = false;
			if (e.Parameter2 != null) forceDay = (bool)(e.Parameter2);
			Precision precision = this.Precision;
			if (e.Parameter3 != null)
            {
				int prec = (int)(double)(e.Parameter3);
				if (prec >= 0 && prec <= 4) precision = (Precision)prec;
            }
			Time t = new Time(time, Precision.TenThousands);
			e.ResultType = LlParamType.String;
			// A zero time prints only when force_day is true. Here force_day decides only whether
			// the value is shown and is not passed to ToString.
			e.ResultValue = t.Value != 0 || forceDay ? t.ToString(precision) : "";
		}
		
		private void AddColorFromRGB(combit.ListLabel23.ListLabel ll)
		{
			var function = new DesignerFunction
			{
				FunctionName = "color_fromrgb",
				MinimalParameters = 1,
				MaximumParameters = 1,
			};
			function.Parameter1 = new DesignerFunctionParameter("RGB") { Type = LlParamType.String };
			function.ResultType = LlParamType.Double;

			function.EvaluateFunction += new EvaluateFunctionHandler(EvaluateColorFromRGB);
			ll.DesignerFunctions.Add(function);
		}

        private void EvaluateColorFromRGB(object sender, EvaluateFunctionEventArgs e)
		{
			// The input is any string that WPF's ColorConverter accepts, such as a colour name or
			// "#AARRGGBB".
			string text = (string)e.Parameter1;
			int color = 0;
			try
			{
				var col = (Color)ColorConverter.ConvertFromString(text);
				// Masking to 24 bits drops the alpha channel. "#FF102030" gives 0x102030, which is
				// 1056816.
				color = (System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B).ToArgb() & 0xffffff);
			}
			catch(Exception)
            {
			}
			e.ResultType = LlParamType.Double;
			e.ResultValue = color;
		}

		private void ApplyStandardSettings()
		{
			this.LL = new combit.ListLabel23.ListLabel();
            LL.DefinePrintOptions += new DefinePrintOptionsHandler(LL_DefinePrintOptions);
			LL.LicensingInfo = "<LicensingInfo>";
			LL.AutoProjectType = this.ProjectType;
			LL.AutoFileAlsoNew = true;
			// Holding the left Shift key while starting a report lets the user choose a different
			// project file. The choice is kept through ProjectFile for later runs.
			if (Keyboard.IsKeyDown(Key.LeftShift))
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = "List & Label|*.lst";
				dialog.FileName = this.ProjectFile;
				dialog.InitialDirectory = Path.GetDirectoryName(this.ProjectFile);
				bool? result = dialog.ShowDialog();
				if (result == true)
				{
					this.ProjectFile = dialog.FileName;
				}
			}
			// The project file is assigned after the optional Shift dialog, so a file picked there
			// takes effect immediately.
			LL.AutoProjectFile = this.ProjectFile;
			if (!string.IsNullOrWhiteSpace(this.Title))
			{
				LL.AutoDialogTitle = this.Title;
			}
			LL.AutoShowSelectFile = this.AutoShowSelectFile;
			LL.Debug = this.ReportSettings != null ? this.ReportSettings.Debug : LlDebug.None;
			string exports = "pdf";
			LL.Core.LlSetOptionString(LlOptionString.ExportsAllowed, exports);
			LL.Core.LlSetOptionString(LlOptionString.ExportsAllowedInPreview, exports);
			LL.Core.LlSetOptionString(LlOptionString.SaveAsPath, this.ExportDirectory);
			LL.ExportOptions.Add(LlExportOption.ExportAllInOneFile, "1");
			LL.ExportOptions.Add(LlExportOption.ExportShowResult, "1");
			LL.SaveFilename+= new SaveFilenameHandler(LL_SaveFilename);
			LL.ExportOptions.Add(LlExportOption.PdfTitle, this.Title);
			LL.ExportOptions.Add(LlExportOption.PdfAuthor, this.ApplicationName);
			LL.ExportOptions.Add(LlExportOption.ExportPath, this.ExportDirectory);
			LL.ExportOptions.Add(LlExportOption.ExportFile, this.ExportFilename);
			LL.ExportOptions.Add(LlExportOption.ExportShowResult, "1");
			LL.Language = System.Globalization.CultureInfo.CurrentUICulture.Parent.TwoLetterISOLanguageName == "de" ? LlLanguage.German : LlLanguage.English;
		}

		private void LL_SaveFilename(object sender, SaveFilenameEventArgs e)
		{
			// Every save from the designer copies the saved file into a "Backup" folder next to
			// it.
			BackupFile(e.FileName, true);
		}

		private void BackupFile(string file, bool incrementSubdir)
		{
			try
			{
				string backupFile = Path.Combine(Path.GetDirectoryName(file), "Backup");
				if (!Directory.Exists(backupFile))
				{
					Directory.CreateDirectory(backupFile);
				}
				// The backup name is the timestamp to the second, then "inc" or "non-inc", then
				// the original name, for example "yyyy-MM-dd_HH-mm-ss_inc_Results.lst".
				backupFile = Path.Combine(backupFile, string.Concat(DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), "_", incrementSubdir ? "inc" : "non-inc", "_", Path.GetFileName(file)));
				// Any failure while creating the folder or copying the file is ignored, so a save
				// never fails because of the backup.
				File.Copy(file, backupFile);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Override to indicate process is started within application.
		/// </summary>
		protected virtual void OnProcessStarted()
        {
		   ApplicationBase.ShowStatus(System.Windows.Application.Current.MainWindow, Strings.ReportRunning);
        }

		/// <summary>
		/// Override to indicate process is finished within application.
		/// </summary>
		protected virtual void OnProcessFinished()
        {
            // Application.Current can already be null when the report finishes during shutdown.
            if (System.Windows.Application.Current != null)
            { 
			    ApplicationBase.ShowStatus(System.Windows.Application.Current.MainWindow, Strings.ReportComplete);
            }
        }

        /// <summary>
		/// Shows, prints or exports the report or opens it in the designer.
		/// </summary>
		/// <param name="type">Specify the output type.</param>
		public void Process(OutputTypes type)
		{
			this.outputType = type;
			this.OnProcessStarted();
			this.Initialize();
			if (this.LL != null)
			{
				switch (type)
				{
					case OutputTypes.Preview:
						this.ShowPreview();
						break;
					case OutputTypes.Designer:
						this.ShowDesigner();
						break;
					case OutputTypes.Print:
						this.Print();
						break;
					case OutputTypes.ExportPdf:
						this.ExportPdf();
						break;
				}
				// The designer or the file selection may have switched project files, and this
				// keeps the last one for the next run.
				if (!string.IsNullOrWhiteSpace(LL.AutoProjectFile))
				{
					this.ProjectFile = LL.AutoProjectFile;
				}
				// A new ListLabel object is created on every Process call, and each one is
				// disposed after its single output.
				this.DisposeListLabel();
			}
			this.OnProcessFinished();
		}

		private void DisposeListLabel()
		{
			LL.Dispose();
		}

		private void LL_DefinePrintOptions(object sender, EventArgs e)
		{
			switch (outputType)
			{
				case OutputTypes.Preview:
					// The preview job name is set only on the first DefinePrintOptions call of
					// each preview run. ShowPreview sets the flag again before printing.
					if (!showReportPreview)
					{
						return;
					}
					showReportPreview = false;
					LL.Core.LlPrintSetOptionString(LlPrintOptionString.JobName, Strings.ReportPreview);
					break;
				case OutputTypes.Print:
					LL.Core.LlPrintSetOptionString(LlPrintOptionString.JobName, Strings.ReportPrint);
					break;
				// Designer and export runs keep List & Label's default job name.
				default:
					return;
			}
		}

		/// <summary>
		/// Shows the report in the preview window.
		/// </summary>
		private void ShowPreview()
		{
			this.showReportPreview = true;
            LL.AutoDestination = LlPrintMode.Preview;
            LL.AutoShowPrintOptions = this.ShowPrintOptions;
			if (!string.IsNullOrWhiteSpace(this.ExportFilename))
			{
				LL.ExportOptions.Add(LlExportOption.ExportFile, this.ExportFilename);
			}
			try
			{
				LL.Print();
			}
			catch (LL_Expression_Exception)
			{
				MessageBox.Show(Strings.ReportCalculationError, Strings.ReportPreview, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			catch (LL_User_Aborted_Exception)
			{
			}
			catch (Exception x)
			{
				ApplicationBase.ShowError(string.Concat(Strings.ReportRuntimeError, x.Message));
			}
		}
		/// <summary>
		/// Shows the report in designer
		/// </summary>
		private void ShowDesigner()
		{
			if (!string.IsNullOrWhiteSpace(this.MainWindowDesignerTitle))
			{
				System.Windows.Application.Current.MainWindow.Title = this.MainWindowDesignerTitle;
			}
			try
			{
				LL.Design();
			}
			catch (LL_User_Aborted_Exception)
			{
			}
			catch (Exception x)
			{
				ApplicationBase.ShowError(string.Concat(Strings.ReportRuntimeError, x.Message));
			}
			// Application.Current is checked again because the designer can run while the
			// application is shutting down.
			if (!string.IsNullOrWhiteSpace(this.MainWindowTitle) && System.Windows.Application.Current != null)
			{
				System.Windows.Application.Current.MainWindow.Title = this.MainWindowTitle;
			}
		}
		/// <summary>
		/// Prints the report.
		/// </summary>
		private void Print()
		{
			LL.AutoShowPrintOptions = this.ShowPrintOptions;
			LL.AutoDestination = LlPrintMode.Normal;
			try
			{
				LL.Print();
			}
			catch (LL_Expression_Exception)
			{
				MessageBox.Show(Strings.ReportCalculationError, Strings.ReportPreview, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			catch (LL_User_Aborted_Exception)
			{
			}
			catch (LL_Parameter_Exception)
			{
				MessageBox.Show(Strings.ReportParameterError, Strings.ReportPreview, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			catch (Exception x)
			{
				ApplicationBase.ShowError(string.Concat(Strings.ReportRuntimeError, x.Message));
			}
        }

		/// <summary>
		/// Gets or sets whether to export without showing a dialog. Default is false.
		/// </summary>
		public bool QuietExport {get; set;}

		/// <summary>
		/// Gets or sets whether to open the exported file in its associated application after the export process is finished. Default is false.
		/// </summary>
		public bool OpenExportedFile { get; set; }

		/// <summary>
		/// Exports the report to PDF format.
		/// </summary>
		private void ExportPdf()
		{
			LL.AutoShowPrintOptions = this.ShowPrintOptions;
			LL.AutoDestination = LlPrintMode.Export;
			LL.ExportOptions.Add(LlExportOption.ExportTarget, "pdf");
			// The extension check ignores case, so "Report.PDF" is left as it is while "Report"
			// becomes "Report.pdf".
			if (!string.IsNullOrWhiteSpace(this.ExportFilename) && !this.ExportFilename.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
			{
				// The value is assigned through the property, so the name is cleaned of invalid
				// characters again.
				this.ExportFilename = string.Concat(this.ExportFilename, ".pdf");
			}
			if (!string.IsNullOrWhiteSpace(this.ExportFilename))
			{
				LL.ExportOptions.Add(LlExportOption.ExportFile, this.ExportFilename);
			}
			// These options are added last in the run, after the standard settings, and decide
			// quiet mode and whether the result is opened.
			LL.ExportOptions.Add(LlExportOption.ExportQuiet, this.QuietExport ? "1" : "0");
			LL.ExportOptions.Add(LlExportOption.ExportShowResult, this.OpenExportedFile ? "1" : "0");
			try
			{
				LL.Print();
			}
			catch (LL_User_Aborted_Exception)
			{
			}
			catch (Exception x)
			{
				ApplicationBase.ShowError(string.Concat(Strings.ReportRuntimeError, x.Message));
			}
		}

		protected void AddVariables(string ns, object obj, combit.ListLabel23.ListLabel ll = null)
		{
			if (ll == null) ll = LL;
			if (obj == null) return;
			var type = obj.GetType();
			PropertyInfo[] ps = null;
			// Enums, primitives and strings are registered under ns itself. Other objects are
			// flattened into one variable per public property named ns_Property, so a property
			// Name under "Club" becomes "Club_Name".
			if (type.IsEnum || type.IsPrimitive || obj is string)
			{
				ll.Variables.Add(ns, obj);
				return;
			}
			ps = obj.GetType().GetProperties();
			foreach (var p  in ps)
			{
				var v = p.GetValue(obj);
				if (v == null)
				{
					var rt = p.PropertyType;
					// A null string becomes "" and a null int? becomes 0, so the variable still
					// exists in the designer. Other null properties are not registered.
					if (rt.Equals(typeof(string))) v = "";
					else if (rt.Equals(typeof(int?))) v = 0;
				}
				if (v != null)
				{
					// Decimal and int are added through their own typed overloads rather than as
					// object.
					if (v is decimal)
					{
						ll.Variables.Add(string.Concat(ns, "_", p.Name), (decimal)v);
						continue;
					}
					if (v is int)
					{
						ll.Variables.Add(string.Concat(ns, "_", p.Name), (int)v);
						continue;
					}
					ll.Variables.Add(string.Concat(ns, "_", p.Name), v);
				}
			}
		}

		/// <summary>
		/// Tables are matched by name inside the first report container of each project. A name
		/// missing from the source is skipped.
		/// </summary>
		public static void CopyTemplateTables(string sourceProjectFile, string targetProjectFile, bool insertAtTop, params string[] tableNames)
		{
			// open projects
			using (combit.ListLabel23.ListLabel srcLL = new combit.ListLabel23.ListLabel())
			{
				srcLL.LicensingInfo = "<LicensingInfo>";
				srcLL.AutoProjectType = LlProject.List;
				using (combit.ListLabel23.ListLabel dstLL = new combit.ListLabel23.ListLabel())
				{
					dstLL.LicensingInfo = "<LicensingInfo>";
					dstLL.AutoProjectType = LlProject.List;

					using (combit.ListLabel23.Dom.ProjectList srcProj = new combit.ListLabel23.Dom.ProjectList(srcLL))
					{
						srcProj.Open(sourceProjectFile, combit.ListLabel23.Dom.LlDomFileMode.OpenExisting, combit.ListLabel23.Dom.LlDomAccessMode.ReadWrite, combit.ListLabel23.Dom.LlDomSettings.IgnoreFormulaErrors);
						var src = GetFirstOrDefaultObject<combit.ListLabel23.Dom.ObjectReportContainer>(srcProj, null);

						using (combit.ListLabel23.Dom.ProjectList dstProj = new combit.ListLabel23.Dom.ProjectList(dstLL))
						{
							dstProj.Open(targetProjectFile, combit.ListLabel23.Dom.LlDomFileMode.OpenExisting, combit.ListLabel23.Dom.LlDomAccessMode.ReadWrite, combit.ListLabel23.Dom.LlDomSettings.IgnoreFormulaErrors);
							var dstRoot = GetFirstOrDefaultObject<combit.ListLabel23.Dom.ObjectReportContainer>(dstProj, null);

							foreach (var tableName in tableNames)
							{
								combit.ListLabel23.Dom.SubItemBase srcSubItem = src.SubItems[tableName];
								if (srcSubItem != null)
								{
									combit.ListLabel23.Dom.SubItemBase tgtSubItem = dstRoot.SubItems[tableName];
									// An existing target table is overwritten only when it is of
									// the same kind as the source table. Otherwise it is left
									// unchanged.
									if (tgtSubItem != null)
									{
										// update existing subitem template
										if (tgtSubItem.GetType().Equals(srcSubItem.GetType()))
										{
											CopyTemplate(tgtSubItem, srcSubItem);
										}
									}
									else if (insertAtTop)
									{
										// add new subitem at specified position
										object newSubItem;
										if (!(srcSubItem is combit.ListLabel23.Dom.SubItemStaticTable))
										{
											newSubItem = dstRoot.SubItems.InsertNewTable(0);
										}
										else
										{
											newSubItem = dstRoot.SubItems.InsertNewStaticTable(0);
										}
										CopyTemplate(newSubItem, srcSubItem);
									}
									else
									{
										object newSubItem;
										if (!(srcSubItem is combit.ListLabel23.Dom.SubItemStaticTable))
										{
											newSubItem = dstRoot.SubItems.AddNewTable();
										}
										else
										{
											newSubItem = dstRoot.SubItems.AddNewStaticTable();
										}
										CopyTemplate(newSubItem, srcSubItem);
									}
								}
							}
							// The target project is saved once after all names are handled. The
							// source project is opened read-write but is not saved.
							dstProj.Save();
						}
					}
				}
			}
		}
	}
}
