/*
 * Runs DeckLink startup on one dedicated MTA background thread. Initialize starts that thread and
 * blocks until discovery has started and the converter exists, or until startup fails; a failure
 * is stored in InitializationException instead of being thrown. The thread then waits until Stop
 * signals it, stops discovery and exits, and Stop joins it. MTAAction and MTAFunc run a delegate
 * on a thread-pool thread, waiting at most one second for it to finish.
 */
using System;
using System.Threading;
using System.Windows;

namespace evdaro.CameraCapture.Blackmagic
{
    public static class DecklinkThreading
    {
        /// <summary>
        /// Auto-reset events: each Set releases one waiting thread and then resets itself.
        /// </summary>
        private static EventWaitHandle stop = new EventWaitHandle(false, EventResetMode.AutoReset);
        private static EventWaitHandle started = new EventWaitHandle(false, EventResetMode.AutoReset);
        
        private static Thread decklinkThread;
        private static bool isStarted = false;

        private static Exception initializationException = null;

        private static DecklinkDeviceDiscovery discovery;
        private static Bgra32FrameConverter conv;

        public static void Initialize()
        {
            // Later calls return at once, even after a failed start or a Stop, because the thread
            // field is never cleared.
            if (DecklinkThreading.decklinkThread != null) return;

            DecklinkThreading.decklinkThread = new Thread(() => DecklinkThreading.DecklinkAction());
            // COM objects created on this thread belong to the multithreaded apartment.
            DecklinkThreading.decklinkThread.SetApartmentState(ApartmentState.MTA);
            DecklinkThreading.decklinkThread.IsBackground = true;
            DecklinkThreading.decklinkThread.Start();

            // Returns after either success or failure; callers check IsStarted or
            // InitializationException to tell which.
            started.WaitOne();
        }

        /// <summary>
        /// Requires a prior Initialize, since decklinkThread is otherwise null. If startup failed,
        /// the thread has already exited and Join returns immediately.
        /// </summary>
        public static void Stop()
        {
            stop.Set();
            decklinkThread.Join();
        }

        public static bool IsStarted
        {
            get { return DecklinkThreading.isStarted; }
            set { DecklinkThreading.isStarted = value; }
        }
        public static Exception InitializationException
        {
            get { return DecklinkThreading.initializationException; }
            private set { DecklinkThreading.initializationException = value; }
        }

        private static void DecklinkAction()
        {
            try
            {
                // Initialize Decklink components used throughout the application.
                discovery = DecklinkDeviceDiscovery.Instance;
                discovery.Start();
                conv = Bgra32FrameConverter.Instance;
            }
            catch (Exception ex)
            {
                // Stored before signaling, so the exception is visible as soon as Initialize
                // returns; the thread then ends without waiting for Stop.
                DecklinkThreading.InitializationException = ex;
                started.Set();
                return;
            }

            // Set before signaling, so IsStarted is already true when Initialize returns.
            isStarted = true;
            started.Set();

            // Keeps discovery running until Stop sets the event.
            stop.WaitOne();

            discovery.Stop();
            isStarted = false;
        }
    }

    public class MTAAction
    {
        private ManualResetEvent mre;
        private readonly Action invokeDelegate;
        public MTAAction(Action action)
        {
            this.invokeDelegate = action;
            mre = new ManualResetEvent(false);
            // The delegate runs on a thread-pool thread, which is in the multithreaded apartment.
            ThreadPool.QueueUserWorkItem(new WaitCallback(MTAActionThreadPoolCallback), 0);
            // On timeout, the constructor returns while the delegate may still be running; an
            // exception from the delegate is not caught here and leaves the event unset.
            mre.WaitOne(1000); // yes, we could have used WaitOne() or Join(), that would have give us an infinite wait loop, the implemented approach is better.
        }

        public void MTAActionThreadPoolCallback(Object threadContext)
        {
            this.invokeDelegate();
            mre.Set();
        }
    }

    public class MTAFunc<T> where T : struct
    {
        private ManualResetEvent mre;
        private readonly Func<T> invokeDelegate;
        private T returnValue;

        public MTAFunc(Func<T> func)
        {
            this.returnValue = default(T);
            this.invokeDelegate = func;
            mre = new ManualResetEvent(false);
        }

        public T Value
        {
            get
            {
                // Clears the previous read's signal so that it cannot end this wait early; each
                // read of Value runs the delegate again.
                mre.Reset();
                ThreadPool.QueueUserWorkItem(new WaitCallback(MTAFuncThreadPoolCallback), 0);
                mre.WaitOne(1000); // yes, we could have used WaitOne() or Join(), that would have give us an infinite wait loop, the implemented approach is better.
                // If the delegate has not finished within one second, this returns the previous
                // result or default(T), for example 0 for int.
                return this.returnValue;
            }
        }

        public void MTAFuncThreadPoolCallback(Object threadContext)
        {
            this.returnValue = this.invokeDelegate();
            mre.Set();
        }
    }
}
