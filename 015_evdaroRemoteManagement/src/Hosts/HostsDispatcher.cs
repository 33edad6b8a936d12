/*
 * Owns the root HostsGroup built from the configuration, and a single Changed event that group and
 * host edits raise through OnChanged. Stop disposes the whole group tree, which stops every host's
 * threads.
 */
using System;
using evdaro.Assorted;
using evdaro.Wpf;
using System.Windows;
using System.Windows.Threading;

namespace evdaro.RemoteManagement.Hosts
{
    public class HostsDispatcher
    {
        #region Variables
        private Dispatcher dispatcher;
        #endregion

        #region Properties
        public HostsGroup Groups { get; set; }
        #endregion

        public HostsDispatcher(Config config)
        {
            // Built on the UI thread, whose dispatcher the change notifications go to.
            this.dispatcher = Dispatcher.CurrentDispatcher;

            // The root group has no parent; it recursively creates all subgroups and hosts, and
            // each host starts its ping thread as it is created.
            this.Groups = new HostsGroup(null, config.HostsGroups);
        }

        public void Stop()
        {
            this.Groups.Dispose();
        }

        #region Events
        public event EventHandler Changed;
        public void OnChanged()
        {
            Changed.OnEvent(this, null, new SynchronizeInvokeWrapper(this.dispatcher));
        }
        #endregion
    }
}
