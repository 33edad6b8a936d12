using System.Windows;
using evdaro.Communication.Packets;
using TimeNet.Packets.Runs;

namespace TimeNet.InfomonitorWpf
{
    /// <summary>
    /// The Runs display: the competitor on course with his intermediates, the result list and the
    /// running times, as the server sends them.
    /// </summary>
    public partial class Runs : Window
    {
        App app;

        public Runs()
        {
            InitializeComponent();

            app = System.Windows.Application.Current as App;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            columnNation.Header = App.Settings.HeaderNation;

            if (app.Halted)
            {
                WindowState = WindowState.Maximized;
                WindowStyle = WindowStyle.None;
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            app.RunsWindow = null;
        }

        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            bool full = WindowStyle != WindowStyle.None;
            WindowState = full ? WindowState.Maximized : WindowState.Normal;
            WindowStyle = full ? WindowStyle.None : WindowStyle.SingleBorderWindow;
        }

        public void OnClock(Ping ping)
        {
            lblClock.Content = ping.ServerTime;
        }

        internal void OnStaged(Stage stage)
        {
            // Stage holds fields, which bindings cannot read.
            txtStageBib.Text = stage.Bib.ToString();
            txtStageName.Text = stage.Name;
            txtStageNation.Text = stage.Nation;
            txtStageTeam.Text = stage.Team;
            txtStageYear.Text = stage.Year.ToString();
            txtStagePreviousRun.Text = stage.PreviousRun;
            txtStageCurrentRun.Text = stage.CurrentRun;
            txtStageTotal.Text = stage.Total;
            txtStageRank.Text = stage.Rank + " " + stage.Diff;
            lvIntermediates.ItemsSource = stage.Intermediates;
        }

        internal void OnResultlist(Resultlist resultlist)
        {
            lvResultlist.ItemsSource = resultlist.Competitors;
        }

        internal void OnRunningTimes(RunningTimes runningTimes)
        {
            lbRunningTimes.ItemsSource = runningTimes.Times;
        }
    }
}
