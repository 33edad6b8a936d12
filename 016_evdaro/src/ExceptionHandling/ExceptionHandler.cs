/*
 * Routes unhandled exceptions from the AppDomain, from Windows Forms threads and from the WPF
 * dispatcher into one handler. That handler logs the exception, copies its full text to the
 * clipboard and shows it in a modal ExceptionDialog. Attach must run before the exceptions it
 * should catch, and Detach removes the same three handlers. CreateZipFromException separately
 * packs exception details and a screenshot into a zip file on the desktop.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using evdaro.UserInterface;
using Screenshot = evdaro.Assorted.Screenshot;
using Environment = evdaro.Assorted.Environment;

using evdaro.Assorted;
using evdaro.Logging;
using C1.WPF.Excel;
using Screen = System.Windows.Forms.Screen;

namespace evdaro.ExceptionHandling
{
    public static class ExceptionHandler
    {
        /// <summary>
        /// Overwritten on every ShowException call, so together with the next field it holds only
        /// the latest exception and the dialog created for it.
        /// </summary>
        private static Exception lastException;
        private static Form lastExceptionForm;

        public static void Attach()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            // The WPF hook is added only if an Application object already exists when Attach runs;
            // calling Attach earlier leaves dispatcher exceptions out of this handler.
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        private static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowException(e.Exception);
            // Marking the exception handled stops the dispatcher from rethrowing it, so the WPF
            // application keeps running after the dialog is closed.
            e.Handled = true;
        }

        public static void Detach()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
            if (System.Windows.Application.Current != null)
                System.Windows.Application.Current.DispatcherUnhandledException -= Current_DispatcherUnhandledException;
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object, so the as-cast yields null when something other
            // than an Exception was thrown; this event cannot stop the process from terminating.
            ShowException(e.ExceptionObject as Exception);
        }

        public static void ShowException(Exception ex)
        {
            lastException = ex;

            var logging = Logging.Logging.DefaultLogging;
            // Logging is optional: without a default logger the exception is only shown and
            // copied.
            if (logging != null)
                logging.Log("Exception", ex);

            ExceptionDialog ed = new ExceptionDialog(ex);
            lastExceptionForm = ed;

            // The copy happens before ShowDialog, so the full text is already on the clipboard
            // while the dialog is open.
            Environment.CopyToClipboard(ex.ToFullExceptionString());

            ed.ShowDialog();
        }

        #region Zip

        public static string CreateZipFromException(Exception ex)
        {
            // hh is the 12-hour clock with no AM/PM marker: a time of 14:05:09 is rendered as
            // 02-05-09.
            string zipFilename = DateTime.Now.ToString("yyyy-MM-dd hh-mm-ss") + " Application Exception.zip";
            C1.C1Zip.C1ZipFile zip = new C1.C1Zip.C1ZipFile(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), zipFilename), true)
            {
                CompressionLevel = C1.C1Zip.CompressionLevelEnum.BestCompression,
            };
            // Details are written to a temp file first because zip entries are added from files;
            // the entry assembly's full name is written before the combined exception text.
            string file = Path.GetTempFileName();
            StreamWriter sw = new StreamWriter(file);
            sw.WriteLine(Assembly.GetEntryAssembly().FullName);
            sw.WriteLine(ex.ToCombinedString());
            sw.Close();
            string screenshotFile = Path.GetTempFileName();
            Screenshot.SaveScrenshot(screenshotFile);

            zip.Entries.Add(file, "information.txt");
            zip.Entries.Add(screenshotFile, "screenshot.png");

            zip.Close();

            // Only the bare file name is returned; the zip itself lies in the user's Desktop
            // folder.
            return zipFilename;
        }

        #endregion Zip
    }
}
