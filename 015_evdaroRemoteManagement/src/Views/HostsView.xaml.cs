/*
 * HostsView is a docking window whose DataContext is the App itself, so its bindings reach
 * application properties by path and need no rebinding.
 */
using AvalonDock;
using evdaro.Application.Docking;
using System;
using System.ComponentModel;
using System.Windows;

namespace evdaro.RemoteManagement.Views
{
    /// <summary>
    /// Interaction logic for HostsView.xaml
    /// </summary>
    public partial class HostsView : evdaro.Application.Docking.Window
    {
        private App app;

        public HostsView()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            app = System.Windows.Application.Current as App;
            // When the current application is not App, the view stays unbound.
            if (app == null) return;

            DataContext = app;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
