using System;
using combit.ListLabel23;
using System.Drawing.Design;
using evdaro;
using evdaro.UserInterface;
using combit.ListLabel23.WPF;
using System.Windows;

namespace evdaro.Application.Reports
{
    /// <summary>
    /// Event to add, bind, hide, or do something to parametric report parameter and check them at the same time.
    /// </summary>

    public class RefreshEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are stored as given; null is not rejected, so handlers should check them
        /// before use.
        /// </summary>
        public RefreshEventArgs( ListLabel report, FrameworkElement element ) 
        {
            Report = report;
            Element = element;
        }
        ListLabel _Report;
        public ListLabel Report
        {
            get { return _Report; }
            set { _Report = value; }
        }
        FrameworkElement _Element;
        public FrameworkElement Element
        {
            get { return _Element; }
            set { _Element = value; }
        }
        /// <summary>
        /// Starts false; a handler sets it to true to stop the refresh, and later handlers see the
        /// flag.
        /// </summary>
        bool _Cancel;
        public bool Cancel
        {
            get { return _Cancel; }
            set { _Cancel = value; }
        }
    }
}
