using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace evdaro.Wpf
{
    /// <summary>
    /// Lets code written for Windows Forms' ISynchronizeInvoke marshal onto a WPF Dispatcher.
    /// </summary>
    public class SynchronizeInvokeWrapper : ISynchronizeInvoke
    {
        private readonly Dispatcher dispatcher;

        public SynchronizeInvokeWrapper(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public bool InvokeRequired
        {
            get { return !dispatcher.CheckAccess(); }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return new OperationResult(dispatcher.BeginInvoke(method, DispatcherPriority.Normal, args));
        }

        public object EndInvoke(IAsyncResult result)
        {
            var operation = ((OperationResult)result).Operation;
            operation.Wait();
            return operation.Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return dispatcher.Invoke(method, DispatcherPriority.Normal, args);
        }

        private class OperationResult : IAsyncResult
        {
            public readonly DispatcherOperation Operation;

            public OperationResult(DispatcherOperation operation)
            {
                Operation = operation;
            }

            public bool IsCompleted
            {
                get { return Operation.Status == DispatcherOperationStatus.Completed; }
            }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { throw new NotSupportedException(); }
            }

            public object AsyncState
            {
                get { return null; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }
        }
    }

    public static class DispatcherExtensions
    {
        public static ISynchronizeInvoke AsSynchronizeInvoke(this Dispatcher dispatcher)
        {
            return new SynchronizeInvokeWrapper(dispatcher);
        }
    }
}
