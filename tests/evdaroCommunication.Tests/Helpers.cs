using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace evdaroCommunication.Tests
{
    [Serializable]
    public class Packet
    {
        public string Name;
        public int Value;
    }

    internal static class Wait
    {
        public const int Timeout = 10000;

        /// <summary>
        /// The next item an event put into the queue, or a failure after the timeout.
        /// </summary>
        public static T Next<T>(BlockingCollection<T> queue)
        {
            T item;
            Assert.True(queue.TryTake(out item, Timeout), "Timed out waiting for " + typeof(T).Name);
            return item;
        }

        public static void Until(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddMilliseconds(Timeout);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for a condition");
                Thread.Sleep(20);
            }
        }

        public static int FreeTcpPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static int FreeUdpPort()
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }
    }

    /// <summary>
    /// Runs invoked delegates on its own thread, like a window's message loop.
    /// </summary>
    internal sealed class ThreadInvoker : ISynchronizeInvoke, IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        public readonly Thread Thread;

        public ThreadInvoker()
        {
            this.Thread = new Thread(() => { foreach (Action action in this.work.GetConsumingEnumerable()) action(); });
            this.Thread.IsBackground = true;
            this.Thread.Start();
        }

        public bool InvokeRequired
        {
            get { return Thread.CurrentThread != this.Thread; }
        }

        public object Invoke(Delegate method, object[] args)
        {
            object result = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                this.work.Add(() => { result = method.DynamicInvoke(args); done.Set(); });
                done.Wait();
            }
            return result;
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            throw new NotSupportedException();
        }

        public object EndInvoke(IAsyncResult result)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            this.work.CompleteAdding();
        }
    }

    /// <summary>
    /// A pseudo-terminal pair: the port opens SlaveName, the test talks through the master side.
    /// </summary>
    internal sealed class PseudoTerminal : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("__Internal")] private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string targetDll, string targetFunc);

        /// <summary>
        /// Mono's serial port switches DTR and RTS when it opens, and a pseudo-terminal has no
        /// such lines (ENOTTY). Stand-in for them: Mono's native set_signal is mapped to getpid,
        /// which always succeeds; every other function stays in libMonoPosixHelper.
        /// </summary>
        static PseudoTerminal()
        {
            mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", "set_signal", "libc.so.6", "getpid");
            mono_dllmap_insert(IntPtr.Zero, "MonoPosixHelper", null, "libMonoPosixHelper.so", null);
        }

        private readonly int master;
        public readonly string SlaveName;

        public PseudoTerminal()
        {
            this.master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            Assert.True(this.master >= 0 && grantpt(this.master) == 0 && unlockpt(this.master) == 0, "No pseudo-terminal");
            this.SlaveName = Marshal.PtrToStringAnsi(ptsname(this.master));
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            write(this.master, bytes, (IntPtr)bytes.Length);
        }

        /// <summary>
        /// Reads until the text ends with the given suffix.
        /// </summary>
        public string ReadUntil(string suffix)
        {
            Task<string> reading = Task.Run(() =>
            {
                StringBuilder text = new StringBuilder();
                byte[] buffer = new byte[256];
                while (!text.ToString().EndsWith(suffix))
                {
                    int count = (int)read(this.master, buffer, (IntPtr)buffer.Length);
                    if (count <= 0) break;
                    text.Append(Encoding.ASCII.GetString(buffer, 0, count));
                }
                return text.ToString();
            });
            Assert.True(reading.Wait(Wait.Timeout), "Timed out reading the pseudo-terminal");
            return reading.Result;
        }

        public void Dispose()
        {
            close(this.master);
        }
    }
}
