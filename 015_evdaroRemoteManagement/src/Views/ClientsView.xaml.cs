/*
 * ClientsView is a docking window that binds to the application's ClientManager and follows it
 * when App reports a new one.
 */
using AvalonDock;
using evdaro.Application.Docking;
using System;
using System.ComponentModel;
using System.Windows;

namespace evdaro.RemoteManagement.Views
{
    /// <summary>
    /// Interaction logic for ClientsView.xaml
    /// </summary>
    public partial class ClientsView : evdaro.Application.Docking.Window
    {
        private App app;

        public ClientsView()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            app = System.Windows.Application.Current as App;
            // When the current application is not App, the view stays unbound.
            if (app == null) return;

            DataContext = app.ClientManager;
            // Each loaded config brings its own ClientManager.
            app.PropertyChanged += (s, a) => { if (a.PropertyName == "ClientManager") DataContext = app.ClientManager; };
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
