using System;
using System.Collections.ObjectModel;

namespace evdaro.RemoteManagement.Hosts
{
    /// <summary>
    /// The clients pane's list: every Client in the loaded config's host tree, gathered again
    /// whenever the tree changes.
    /// </summary>
    public class ClientManager
    {
        private readonly HostsDispatcher hostsDispatcher;

        public ObservableCollection<Client> Clients { get; } = new ObservableCollection<Client>();

        /// <summary>
        /// Made after the config's HostsDispatcher, whose clients it lists.
        /// </summary>
        public ClientManager(Config config)
        {
            this.hostsDispatcher = Program.HostsDispatcher;
            this.hostsDispatcher.Changed += HostsDispatcher_Changed;
            HostsDispatcher_Changed(this, EventArgs.Empty);
        }

        private void HostsDispatcher_Changed(object sender, EventArgs e)
        {
            this.Clients.Clear();
            foreach (Client client in this.hostsDispatcher.Groups.Clients)
                this.Clients.Add(client);
        }

        /// <summary>
        /// The clients themselves stop with the hosts (HostsDispatcher.Stop).
        /// </summary>
        public void Stop()
        {
            this.hostsDispatcher.Changed -= HostsDispatcher_Changed;
        }
    }
}
