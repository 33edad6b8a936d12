using System;
using System.Windows.Forms;

using Microsoft.WindowsAPICodePack.Dialogs;

using evdaro.Properties;
using evdaro.Assorted;
using evdaro.UserInterface;
using evdaro.ApiCodepack;

namespace evdaro.ExceptionHandling
{
    /// <summary>
    /// Provides functionality to handly application exceptions based on the Task Dialog of the Vista API Codepack
    /// </summary>
    public class ExceptionHandlerVista
    {
        /// <summary>
        /// Attaches the class to AppDomain.CurrentDomain.UnhandledException
        /// </summary>
        public static void Attach()
        {
            // Attach and Detach must be called in pairs, since each Attach adds one more
            // subscription.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Detaches the class from AppDomain.CurrentDomain.UnhandledException
        /// </summary>
        public static void Detach()
        {
            // A new delegate still removes the Attach subscription, because delegates to the same
            // static method compare equal.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        /// <summary>
        /// Stores the last exception occured
        /// </summary>
        private static Exception lastException;

        /// <summary>
        /// Stores the last error dialog shown if Vista API Codepack is supported
        /// </summary>
        private static TaskDialog lastExceptionDialog;

        /// <summary>
        /// Stores the last error dialog shown if Vista API Codepack is NOT supported
        /// </summary>
        private static Form lastExceptionForm;

        /// <summary>
        /// Handles AppDomain.CurrentDomain.UnhandledException
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Exception related event arguments</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A thrown object that is not an Exception arrives here as null because of the as
            // cast.
            ShowException(e.ExceptionObject as Exception, e.IsTerminating);
        }

        /// <summary>
        /// Displays an exception
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <param name="isTerminating">Indicates whether the current application is terminating due to the exception</param>
        public static void ShowException(Exception ex, bool isTerminating)
        {
            // Kept for the save link, whose click handler only receives sender and event
            // arguments.
            lastException = ex;

            if (ApiCodepack.ApiCodepack.RunningOnVista == false)
            {
                ShowExceptionBeforeVista(ex, isTerminating);
            }
            else
            {
                ShowExceptionBeginningWithVista(ex, isTerminating);
            }

            // Both terminating paths show the dialog modally, so the process exits only after the
            // user has closed it.
            if (isTerminating)
            {
                System.Environment.Exit(0);
            }
        }

        private static void ShowExceptionBeginningWithVista(Exception ex, bool isTerminating)
        {
            // Show exception dialog and store it on variable
            lastExceptionDialog = new TaskDialog();

            // Only a terminating dialog is given the active window as its owner.
            if (isTerminating) lastExceptionDialog.OwnerWindowHandle = ApiCodepack.ApiCodepack.GetActiveWindow();
            lastExceptionDialog.Caption = "Exception";
            lastExceptionDialog.Cancelable = true;
            lastExceptionDialog.Icon = TaskDialogStandardIcon.Error;
            lastExceptionDialog.InstructionText = "An unexpected exception occured.";
            lastExceptionDialog.Text = ex.Message;
            lastExceptionDialog.DetailsExpandedLabel = "Hide details";
            lastExceptionDialog.DetailsCollapsedLabel = "Show details";
            lastExceptionDialog.DetailsExpandedText = ex.ToCombinedString();
            lastExceptionDialog.ExpansionMode = TaskDialogExpandedDetailsLocation.ExpandFooter;

            // The link text says Exit or Continue to match isTerminating; the choice only decides
            // whether details are saved.
            var lnkSend = new TaskDialogCommandLink("sendButton", (isTerminating ? "Exit" : "Continue") + " and save exception details");
            lnkSend.Click += new EventHandler(lnkSend_Click);
            lnkSend.Default = true;
            lastExceptionDialog.Controls.Add(lnkSend);

            var lnkDontSend = new TaskDialogCommandLink("dontSendButton", (isTerminating ? "Exit" : "Continue") + " without saving exception details");
            lnkDontSend.Click += new EventHandler(lnkDontSend_Click);
            lastExceptionDialog.Controls.Add(lnkDontSend);

            // A terminating error exits in ShowException anyway, so a separate exit link is
            // offered only when the process can continue.
            if (isTerminating == false)
            {
                var lnkQuit = new TaskDialogCommandLink("quitButton", "Simply Exit");
                lnkQuit.Click += new EventHandler(lnkExitOnly_Click);
                lastExceptionDialog.Controls.Add(lnkQuit);
            }

            // If the Task Dialog cannot be shown, the plain form is shown instead with the same
            // arguments.
            try
            {
                lastExceptionDialog.Show();
            }
            catch (Exception)
            {
                ShowExceptionBeforeVista(ex, isTerminating);
            }
        }

        /// <summary>
        /// Modal when terminating, so ShowException blocks until the user answers; modeless
        /// otherwise, so the application keeps running.
        /// </summary>
        private static void ShowExceptionBeforeVista(Exception ex, bool isTerminating)
        {
            ExceptionDialog exDlg = new ExceptionDialog(ex);
            lastExceptionForm = exDlg;

            if (isTerminating)
            {
                exDlg.ShowDialog();
            }
            else
            {
                exDlg.Show();
            }
        }

        /// <summary>
        /// Handles the send button click by generating a .ZIP-File, saving it to the user desktop and showing a confirmation message 
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Default event arguments</param>
        private static void lnkSend_Click(object sender, EventArgs e)
        {
            CloseDialog();
            var zipFile = ExceptionHandler.CreateZipFromException(lastException);
            new TaskDialog() { Caption = "Finished", Text = "A file named '" + zipFile + "' has been created on your desktop which contains detailed exception descriptions.", Icon = TaskDialogStandardIcon.Information }.Show();
        }

        /// <summary>
        /// Handles the lnkDontSend.Click event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Default event arguments</param>
        private static void lnkDontSend_Click(object sender, EventArgs e)
        {
            CloseDialog();
        }

        /// <summary>
        /// Handles the lnkQuit.Click event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Default event arguments</param>
        private static void lnkExitOnly_Click(object sender, EventArgs e)
        {
            // Ends the message loops without saving any details.
            Application.Exit();
        }

        /// <summary>
        /// Closes the last exception dialog
        /// </summary>
        private static void CloseDialog()
        {
            // Closes at most one dialog, and the Task Dialog wins when both fields are set.
            if (lastExceptionDialog != null) lastExceptionDialog.Close();
            else if (lastExceptionForm != null) lastExceptionForm.Close();
        }
    }
}
