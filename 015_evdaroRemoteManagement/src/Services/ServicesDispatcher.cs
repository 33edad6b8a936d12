/*
 * Owns the root ServicesGroup built from the config and raises Changed for the whole tree.
 * Handlers are dispatched through the dispatcher captured at construction rather than the caller's
 * thread. Stop disposes every group and service under the root.
 */
using evdaro.Assorted;
using evdaro.Wpf;
using System;
using System.Windows;

namespace evdaro.RemoteManagement.Services
{
    public class ServicesDispatcher 
    {
        private System.Windows.Threading.Dispatcher dispatcher;

        public ServicesGroup Groups { get; set; }

        public ServicesDispatcher(Config config)
        {
            // Built on the UI thread, whose dispatcher the change notifications go to.
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // The root group has no parent, so calling Remove on it detaches nothing and only
            // raises Changed.
            Groups = new ServicesGroup(null, config.ServicesGroups);
        }

        public void Stop()
        {
            Groups.Dispose();
        }


        #region Events
        public event EventHandler Changed;
        #endregion
        #region Invoke
        public void OnChanged()
        {
            // The captured dispatcher is wrapped so Events.OnEvent can raise Changed through it.
            Events.OnEvent(Changed, this, null, new SynchronizeInvokeWrapper(dispatcher));
        }
        #endregion
    }
}
