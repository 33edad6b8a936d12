/*
 * ServicesView is a docking window bound to the App object itself, so its bindings resolve against
 * application properties such as the services tree.
 */
using AvalonDock;
using evdaro.Application.Docking;
using System;
using System.ComponentModel;
using System.Windows;

namespace evdaro.RemoteManagement.Views
{
    /// <summary>
    /// Interaction logic for ServicesView.xaml
    /// </summary>
    public partial class ServicesView : evdaro.Application.Docking.Window
    {
        private App app;

        public ServicesView()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            app = System.Windows.Application.Current as App;
            // When the current application is not App, no DataContext is set.
            if (app == null) return;

            DataContext = app;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
