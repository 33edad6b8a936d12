/*
 * Shows an about window whose owner can be passed in. Otherwise it works like the plain about
 * dialog: it fills in the version, header, title and mail text on initialization, and it opens web
 * or mail targets when clicked.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using evdaro.Assorted;

namespace evdaro.Wpf
{
    /// <summary>
    /// Interaction logic for AboutDialogDaldemex.xaml
    /// </summary>
    public partial class AboutDialogDaldemex
    {
        private AboutScreenInformation info;
        public AboutDialogDaldemex(string appName, string mail, Window parentWindow = null) : this(new AboutScreenInformation
        {
            ApplicationName = appName,
            Mail = mail
        }, parentWindow)
        { }

        public AboutDialogDaldemex(AboutScreenInformation info, Window parentWindow = null)
        {
            // An explicit parent wins; without one the application's main window is used, and with
            // no running application the owner stays null.
            Owner = parentWindow ?? Application.Current?.MainWindow;
            this.info = info;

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
            // Uses info, which the constructor assigns before InitializeComponent; the title then
            // copies the formatted header.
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
            // A null Mail yields a bare mailto: target.
            Start("mailto:" + info.Mail);

        }

        private void Logo_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Start("https://www.vendor-site.example");
        }

        /// <summary>
        /// Hands the target to Process.Start; any exception is dropped, so a failed launch leaves
        /// the window as it was and shows no message.
        /// </summary>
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
