/*
 * Writes captured frames to disk on one background thread, then reports each saved file to the
 * current competition. Producers add frames to Records through Enqueue under a lock. The worker
 * polls every 10 ms, takes one frame at a time, writes its raw bytes if present or else saves its
 * bitmap as JPEG, and then calls Competition.OnFrameRecorded, which adds the frame on the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace IDCam
{
    public class FrameRecordManager
    {
        private CameraManager cameraManager;
        private Thread thread;
        public Queue<RecordableFrame> Records { get; set; }


        public FrameRecordManager(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
            Records = new Queue<RecordableFrame>();
        }
        public void Start()
        {
            // A background thread does not keep the process alive on exit.
            thread = new Thread(OnThread);
            thread.IsBackground = true;
            thread.Name = "Frame record thread";
            thread.Start();
        }
        /// <summary>
        /// Start must have run first, since thread is only created there. The loop ends by catching
        /// the abort.
        /// </summary>
        public void Stop()
        {
            thread.Abort();
        }

        private void OnThread()
        {
            while (true)
            {
                try
                {
                    // Count is read outside the lock. Only this thread removes items, so a nonzero
                    // count still holds when Dequeue runs under the lock.
                    if (Records.Count > 0)
                    {
                        RecordableFrame recordableFrame;
                        lock (Records)
                        {
                            recordableFrame = Records.Dequeue();
                        }
                        try
                        {
                            if (recordableFrame.Bytes != null)
                            {
                                File.WriteAllBytes(recordableFrame.DestinationFilename, recordableFrame.Bytes);
                            }
                            else if (recordableFrame.Bitmap != null)
                            {
                                recordableFrame.Bitmap.Save(recordableFrame.DestinationFilename, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                        }
                        finally
                        {
                            // A frame with bytes may carry a decoded bitmap too.
                            if (recordableFrame.HasBitmapCreated)
                                recordableFrame.Bitmap.Dispose();
                        }

                            
                            



                        // Reached only after the write succeeds. A failed write throws past this
                        // call, and the frame is dropped by the outer catch.
                        cameraManager.Competition.OnFrameRecorded(recordableFrame.CameraIndex, recordableFrame.DestinationFilename);
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {

                }
                Thread.Sleep(10);
            }
        }

        public int FrameCount
        {
            get
            {
                int count = 0;
                lock (Records)
                {
                    count = Records.Count;
                }
                return count;
            }
        }

        internal void Enqueue(RecordableFrame record)
        {
            lock (Records)
            {
                Records.Enqueue(record);
            }
        }

        /// <summary>
        /// The whole batch goes in under one lock, so frames from another Enqueue cannot land
        /// between them.
        /// </summary>
        internal void Enqueue(List<RecordableFrame> records)
        {
            lock (Records)
            {
                foreach (var record in records)
                {
                    Records.Enqueue(record);
                }

            }
        }
    }
}
