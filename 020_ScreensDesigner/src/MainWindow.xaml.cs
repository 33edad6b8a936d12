/*
 * Hosts the main window. On load it takes shared state from the running App, restores the window
 * position, sends log entries to a list box and opens a layout file given as the only command-line
 * argument. Both file menu commands pick a .ssx file and pass it to OpenFile, which shows a modal
 * DesignWindow for that layout. When the file did not exist beforehand, the layout's size after
 * the dialog closes becomes the default for the next new layout.
 */
using evdaro.Logging;
using evdaro.Settings;
using evdaro.Wpf;
using Microsoft.Win32;
using Screens.Designer.Layout;
using Screens.Exchange.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ScreensDesigner
{
    public partial class MainWindow : Window
    {
        private App app;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This is the only place app is assigned, so every handler below relies on
            // Window_Loaded having run first.
            app = Application.Current as App;
            if (app.IsDaldemexVersion)
                TitleItem.Content = Title = "Algebaron Screens Designer";
            new WindowPosition(app.Settings.DesignerWindowPosition, this);
            StopwatchElement.IsInDesignMode = true;   

            app.Log.LogOccured += Log_OnEntry;

            XamlWriterEditorHelper.Register<System.Windows.Data.BindingExpression,XamlWriterBindingConvertor>();

            if (app.args.Length == 1)
                OpenFile(app.args[0]);
        }

        private void Log_OnEntry(object sender, LogEventArgs e)
        {
            // Inserting at index 0 keeps the newest entry at the top of the list.
            LogListBox.Items.Insert(0,e.Text);            
        }

        private void SaveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            app.Settings.Save();
        }

        private void SaveAsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog{ Filter = "*.ssx|*.ssx" };
            if(dialog.ShowDialog() == true)
            {
                OpenFile(dialog.FileName);
            }
        }

        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "*.ssx|*.ssx" };
            if (dialog.ShowDialog() == true)
            {
                OpenFile(dialog.FileName);
            }
        }

        void OpenFile(string filename)
        {
            // Strips double quotes from both ends, which a path passed on the command line may
            // carry; a null name is passed on unchanged.
            if (filename != null)
                filename = filename.Trim(new char[] { '\"' });

            bool isNewLayout = !System.IO.File.Exists(filename);
            var designlayout = new DesignLayout(filename,app.Settings.DefaultLayoutWidth, app.Settings.DefaultLayouHeight);
            new DesignWindow(designlayout, app.Settings.WindowPosition).ShowDialog();

            if (isNewLayout)
            {
                app.Settings.DefaultLayoutWidth = designlayout.Width;
                app.Settings.DefaultLayouHeight = designlayout.Height;
            }
        }

        private void VersionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (app.IsDaldemexVersion)
            {
                MessageBox.Show("ScreensDesigner", "Nederlandse versie.");
                return;
            }

            MessageBox.Show("ScreensDesigner", "English version.");
        }
    }
}
