/*
 * Shows an about window for an application. The constructors store the supplied information and
 * attach the window to an owner. The initialized handler fills in the version, header, title and
 * mail texts. Mouse handlers open web or mail targets, and Escape closes the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using evdaro.Assorted;

namespace evdaro.Wpf
{
	/// <summary>
	/// Interaction logic for AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog
	{
		private AboutScreenInformation info;

		/// <summary>
		/// Wraps just a name and mail into a new info object; Assembly stays null, so the main
		/// constructor fills it in.
		/// </summary>
		public AboutDialog(string appName, string mail) : this(new AboutScreenInformation
		{
			ApplicationName = appName,
			Mail = mail
		}) { }

		public AboutDialog(AboutScreenInformation info)
		{
			this.Owner = System.Windows.Application.Current?.MainWindow;
			this.info = info;

			// Writes into the caller's info object, so a shared instance keeps this assembly after
			// the call.
			if (info.Assembly == null)
				info.Assembly = System.Reflection.Assembly.GetCallingAssembly();

            InitializeComponent();

            PreviewKeyDown += OnPreviewKeyDown;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void AboutDialogDaldemex_OnInitialized(object sender, EventArgs e)
		{
			var version = $"Version {UserInterface.AboutScreenDALDEMEX.GetDaldemexVersionInfo()}";
			VersionTextBlock.Text = version;
			HeaderTextBlock.Text = Strings.About.Format(info.ApplicationName);
			this.Title = HeaderTextBlock.Text;
			MailTextBlock.Text = info.Mail;
		}

		private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Start("https://www.partner-site.example");
		}

		private void EmailElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Start("mailto:" + info.Mail);

		}

		private void Logo_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Start("https://www.vendor-site.example");
		}

		private void Start(string v)
		{
			try
			{
				Process.Start(v);
			}
			catch (Exception)
			{
			}
		}
	}
}
