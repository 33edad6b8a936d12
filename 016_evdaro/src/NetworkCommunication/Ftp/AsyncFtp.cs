/*
 * Uploads queued local files to every configured FTP host on one background thread that the
 * constructor starts. Enqueue adds a path under a lock on the instance. The thread polls the
 * queue, takes one path at a time and uploads it to each host in turn. For each host it raises
 * FileUploaded or FileNotUploaded through the ISynchronizeInvoke. Close aborts the thread, and
 * files still queued are then not sent.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace evdaro.NetworkCommunication.Ftp
{
    /// <summary>
    /// Simple file uploading class. LocalFilenames are queued and uploaded by a background thread to multiple FtpHosts.
    /// FileUploaded and FileNotUploaded events are executed using the ISynchronizeInvoke, passed as an argument in the ctor.
    /// </summary>
    public class AsyncFtp
    {
        private ISynchronizeInvoke invoke;
        private IList<FtpSettings> hosts;
        /// <summary>
        /// Shared by Enqueue and the upload thread. Both Enqueue and Dequeue run under lock(this).
        /// </summary>
        private Queue<string> queue = new Queue<string>();
        private Thread uploadThread;

        public AsyncFtp(ISynchronizeInvoke invoke, IList<FtpSettings> hosts)
        {
            this.invoke = invoke;
            this.hosts = hosts;
            uploadThread = new Thread(OnUploadThread);
            uploadThread.Name = "Ftp Upload Thread";
            uploadThread.IsBackground = true;
            uploadThread.Start();
        }

        public void Close()
        {
            if (uploadThread != null)
            {
                // Aborting raises ThreadAbortException in the worker. The worker's catch blocks
                // end the loop quietly.
                uploadThread.Abort();
                uploadThread = null;
            }
        }

        public void Enqueue(string localFilename)
        {
            lock (this)
            {
                queue.Enqueue(localFilename);
            }
        }

        private void OnUploadThread()
        {
            try
            {
                while (true)
                {
                    // Only the upload thread dequeues, so a nonzero Count seen here still holds
                    // when Dequeue runs.
                    if (queue.Count > 0)
                    {
                        string localFilename;
                        lock (this)
                        {
                            localFilename = queue.Dequeue();
                        }

                        // Each host is tried on its own, so a failure on one host does not stop
                        // the upload to the next.
                        foreach (FtpSettings host in hosts)
                        {
                            try
                            {
                                UploadFile(localFilename, host);

                                // moreFilesInQueue is read at the moment of each host's success.
                                // It can change between hosts of the same file if Enqueue runs in
                                // between.
                                OnFileUploaded(host, localFilename, queue.Count > 0);
                            }
                            catch (ThreadAbortException)
                            {
                                return;
                            }
                            catch (Exception ex)
                            {
                                // An exception from a FileUploaded handler also lands here, and is
                                // reported as a failed upload for that host.
                                OnFileNotUploaded(host, localFilename, ex);
                            }
                        }
                    }
                    // The one-millisecond sleep keeps the idle loop from spinning at full CPU.
                    Thread.Sleep(1);
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        public void UploadFile(string localFilename, FtpSettings host)
        {
            // Only the local file name is sent, without its folder. For example,
            // C:\out\results.xml is requested as host.GetUri("results.xml").
            Uri uri = host.GetUri(Path.GetFileName(localFilename));
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.UseBinary = true;
            request.KeepAlive = false;
            // Active mode: the FTP server opens the data connection back to this machine.
            request.UsePassive = false;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            Stream stream = request.GetRequestStream();
            // The whole file is read into memory and written in a single call.
            byte[] data = File.ReadAllBytes(localFilename);
            stream.Write(data, 0, data.Length);
            stream.Close();
        }

        public delegate void FileUploadedEventHandler(FtpSettings host, string localFilename, bool moreFilesinQueue);
        public event FileUploadedEventHandler FileUploaded;
        public void OnFileUploaded(FtpSettings host, string localFilename, bool moreFilesInQueue)
        {
            if (FileUploaded != null)
            {
                // Invoke blocks the upload thread until the handler has run on the owner's thread.
                if (invoke.InvokeRequired)
                {
                    invoke.Invoke(FileUploaded, new object[] { host, localFilename, moreFilesInQueue });
                }
                else
                {
                    FileUploaded(host, localFilename, moreFilesInQueue);
                }
            }
        }

        public delegate void FileNotUploadedEventHandler(FtpSettings host, string localFilename, Exception ex);
        public event FileNotUploadedEventHandler FileNotUploaded;
        public void OnFileNotUploaded(FtpSettings host, string localFilename, Exception ex)
        {
            if (FileNotUploaded != null)
            {
                if (invoke.InvokeRequired)
                {
                    invoke.Invoke(FileNotUploaded, new object[] { host, localFilename, ex });
                }
                else
                {
                    FileNotUploaded(host, localFilename, ex);
                }
            }
        }
    }
}
