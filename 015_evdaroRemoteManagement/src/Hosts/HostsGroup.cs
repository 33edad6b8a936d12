/*
 * Mirrors one level of the saved group tree as live objects. Each group turns its settings' host
 * entries into Host objects of the matching subclass and recurses into its subgroups. Add and
 * Remove edit the settings lists and the observable collections together, so what is saved and
 * what is shown stay in step, and then raise HostsDispatcher.Changed. Dispose, ResetStatistics and
 * Clients walk the whole subtree below a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using evdaro.Application;

namespace evdaro.RemoteManagement.Hosts
{
    public class HostsGroup : IDisposable
    {
        #region Variables
        private bool isDisposed = false;
        #endregion

        #region Properties
        public HostsGroup Parent { get; set; }
        public HostsGroupSettings Settings { get; set; }
        public ObservableCollection<HostsGroup> Groups { get; set; }
        public ObservableCollection<Host> Hosts { get; set; }
        #endregion

        public HostsGroup(HostsGroup parent, HostsGroupSettings settings)
        {
            this.Parent = parent;

            this.Settings = settings;

            this.Hosts = new ObservableCollection<Host>();

            // Each host starts pinging as it is constructed here. Any settings type without its
            // own branch, including plain HostSettings, becomes a generic Host; only a null entry
            // throws.
            foreach (HostSettings h in settings.Hosts)
            {
                Host host;

                if (h is ClientSettings)
                {
                    host = new Client(this, h as ClientSettings);
                }
                else if (h is EthernetVoltmeterSettings)
                {
                    host = new EthernetVoltmeter(this, h as EthernetVoltmeterSettings);
                }
                else if (h is NanostationSettings)
                {
                    host = new Nanostation(this, h as NanostationSettings);
                }
                else if (h is AirCamSettings)
                {
                    host = new AirCam(this, h as AirCamSettings);
                }
                else if (h != null)
                {
                    host = new Host(this, h);
                }
                else
                {
                    throw new NotSupportedException();
                }

                this.Hosts.Add(host);
            }

            this.Groups = new ObservableCollection<HostsGroup>();

            // Subgroups are built after this group's hosts, depth first.
            foreach (HostsGroupSettings h in settings.Groups)
            {
                HostsGroup group = new HostsGroup(this, h);
                this.Groups.Add(group);
            }
        }

        /// <summary>
        /// The host must already belong to a group, because its Parent is read first. Adding a host
        /// to its current group removes it and re-adds it at the end.
        /// </summary>
        public void Add(Host host)
        {
            // Detaching first keeps a host in only one group; it is not disposed, so it keeps
            // pinging in its new group.
            host.Parent.Settings.Hosts.Remove(host.Settings);
            host.Parent.Hosts.Remove(host);

            this.Settings.Hosts.Add(host.Settings);
            this.Hosts.Add(host);

            host.Parent = this;

            Program.HostsDispatcher.OnChanged();
        }

        internal void Add(HostsGroup group)
        {
            // Detaching through Remove also raises Changed, so one move raises it twice. Remove
            // does not dispose, which lets the moved group keep its hosts running.
            group.Remove();

            this.Settings.Groups.Add(group.Settings);
            this.Groups.Add(group);

            group.Parent = this;

            Program.HostsDispatcher.OnChanged();
        }

        /// <summary>
        /// Detaches the group from its parent without disposing it. For the root, whose Parent is
        /// null, only the notification happens.
        /// </summary>
        internal void Remove()
        {
            if (this.Parent != null)
            {
                this.Parent.Settings.Groups.Remove(this.Settings);
                this.Parent.Groups.Remove(this);
            }

            Program.HostsDispatcher.OnChanged();
        }

        public void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;

                // Disposes subgroups first, then this group's hosts; the flag keeps a second call
                // from aborting the threads again.
                foreach (HostsGroup group in this.Groups)
                {
                    group.Dispose();
                }

                foreach (Host host in this.Hosts)
                {
                    host.Dispose();
                }
            }
        }

        #region Methods
        /// <summary>
        /// Collects Client hosts depth first, this group's own before those of its subgroups, into
        /// a new list on each read.
        /// </summary>
        public IEnumerable<Client> Clients
        {
            get
            {
                List<Client> clients = new List<Client>();

                clients.AddRange(this.Hosts.Where(h => h is Client).Cast<Client>());

                foreach (HostsGroup group in this.Groups)
                {
                    clients.AddRange(group.Clients);
                }

                return clients;
            }
        }

        internal void ResetStatistics()
        {
            foreach (HostsGroup group in this.Groups)
            {
                group.ResetStatistics();
            }

            foreach (Host host in this.Hosts)
            {
                host.ResetStatistics();
            }
        }
        #endregion
    }
}
