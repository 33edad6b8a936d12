using System;
using System.ComponentModel;

namespace evdaro.Assorted
{
    /// <summary>
    /// Raises an event when it has handlers, through the synchronization object where one is given
    /// and the caller is on another thread.
    /// </summary>
    public static class Events
    {
        public static void OnEvent<T>(this EventHandler<T> handler, object sender, T e, ISynchronizeInvoke synchronizationObject = null)
        {
            if (handler == null)
                return;
            if (synchronizationObject != null && synchronizationObject.InvokeRequired)
                synchronizationObject.Invoke(handler, new object[] { sender, e });
            else
                handler(sender, e);
        }

        public static void OnEvent(this EventHandler handler, object sender, EventArgs e = null, ISynchronizeInvoke synchronizationObject = null)
        {
            if (handler == null)
                return;
            if (synchronizationObject != null && synchronizationObject.InvokeRequired)
                synchronizationObject.Invoke(handler, new object[] { sender, e ?? EventArgs.Empty });
            else
                handler(sender, e ?? EventArgs.Empty);
        }

        public static void OnEvent(this Delegate handler, object sender, object e, ISynchronizeInvoke synchronizationObject = null)
        {
            if (handler == null)
                return;
            if (synchronizationObject != null && synchronizationObject.InvokeRequired)
                synchronizationObject.Invoke(handler, new object[] { sender, e });
            else
                handler.DynamicInvoke(sender, e);
        }
    }

    public static class Random
    {
        public static readonly System.Random Rnd = new System.Random();
    }
}
