/*
 * Buffers recorded frames in a shared list. A background thread drops and disposes frames older
 * than the pre-impulse window, so only recent frames stay available when a record is taken. Every
 * access to Records locks on the list itself, which is how Enqueue, the DequeueAll and Dequeue
 * readers, FrameCount and the cleanup loop share it. Stop uses the thread that Start creates, so
 * Start must run first. RecordStateChangedEventArgs carries a single recording flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evdaro.Competition;
using System.Threading;

namespace IDCam
{
    public class FrameBufferManager
    {
        CameraManager cameraManager;
        public List<RecordableFrame> Records { get; set; }

        public FrameBufferManager(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
            Records = new List<RecordableFrame>();
        }

        Thread thread;

        public void Start()
        {
            thread = new Thread(new ThreadStart(OnThread));
            thread.IsBackground = true;
            thread.Name = "Frame buffer thread";
            thread.Start();
        }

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
                    var t = Clock.CurrentTime;
                    List<RecordableFrame> recordsToDispose = null;
                    // The cutoff is now minus the pre-impulse record time plus the frame time
                    // offset. For example, now 10.0 s, pre-impulse 3.0 s and offset 0.5 s give 7.5
                    // s, so frames stamped before 7.5 s are discarded.
                    var minimumTime = t - cameraManager.Settings.PreImpulseRecordTime + cameraManager.Settings.FrameTimeOffset;

                    lock (Records)
                    {
                        recordsToDispose = Records.Where(r => r.Timestamp < minimumTime).ToList();
                        Records.RemoveAll(r => recordsToDispose.Contains(r));
                    }

                    if(recordsToDispose != null)
                    {
                        foreach(var r in recordsToDispose)
                        {
                            // Bitmaps are disposed after the lock is released, and only when one
                            // was created, so the lock covers just the list edit.
                            if (r.HasBitmapCreated)
                                r.Bitmap.Dispose();
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                }
                // Any other exception is swallowed so the loop keeps running, and each sweep is
                // followed by a 100 ms pause.
                Thread.Sleep(100);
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
                Records.Add(record);
            }
        }

        internal List<RecordableFrame> DequeueAll()
        {
            List<RecordableFrame> records;
            lock (Records)
            {
                records = new List<RecordableFrame>(Records);
                Records.Clear();
            }
            return records;
        }

        internal List<RecordableFrame> Dequeue(Time startTime, Time endTime)
        {
            lock (Records)
            {
                // A null bound leaves that side open, and both bounds are inclusive; the matched
                // frames leave the buffer under the same lock.
                var records = new List<RecordableFrame>(Records.Where(r => (startTime == null || r.Timestamp >= startTime) && (endTime == null || r.Timestamp <= endTime)));
                Records.RemoveAll(r => records.Contains(r));
                return records;
            }
        }
    }

    public class RecordStateChangedEventArgs : EventArgs
    {
        public bool IsRecording { get; set; }

        public RecordStateChangedEventArgs()
            : base()
        {
        }

        public RecordStateChangedEventArgs(bool isRecording)
            : base()
        {
            this.IsRecording = isRecording;
        }
    }
}
