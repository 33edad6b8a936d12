/*
 * Event data that carries the application version a change notification reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IDCam.Library
{
    public class ApplicationVersionChangedEventArgs : EventArgs
    {
        public ApplicationVersionManager.ApplicationVersions ApplicationVersion { get; set; }
    }
}
