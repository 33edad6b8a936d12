/*
 * Buffers SQL work for one MySQL database and sends it from two background threads. Callers queue
 * parameterized DbCommands, plain SQL strings in one of three numbered queues, or image uploads.
 * On each pass the statement thread takes at most one item from each queue and runs them in one
 * transaction, while the image thread sends one upload per pass. Both threads share dbCommand and
 * its connection, and each holds commandLock for a whole pass, so their work never interleaves on
 * it. Start must run before anything is sent, since it builds db and dbCommand, and results are
 * reported through the two events, raised on the worker threads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

namespace evdaro.Database
{

    public class AsyncDatabase
    {
        public DatabaseSettingsAsync settings;
        private Thread threadExecute;
        private Thread threadImageExecute;
        /// <summary>
        /// Queue 0 as far as ClearQueue is concerned: parameterized commands, copied into dbCommand
        /// one per pass and always run first in the transaction.
        /// </summary>
        private Queue<DbCommand> sendQueue = new Queue<DbCommand>();
        /// <summary>
        /// Numbered string queues 1 to 3. ExecuteSql(string) uses queue 1, and each pass takes at
        /// most one statement from each, in the order 1, 2, 3.
        /// </summary>
        private Queue<string> sendQueue1 = new Queue<string>();
        private Queue<string> sendQueue2 = new Queue<string>();
        private Queue<string> sendQueue3 = new Queue<string>();
        private Queue<ImageUpload> imageQueue = new Queue<ImageUpload>();
        internal DataAbstraction db;
        public DbCommand dbCommand;
        /// <summary>
        /// Held by both worker threads for a whole pass, so the statement thread and the image
        /// thread never use dbCommand or its connection at the same time.
        /// </summary>
        private readonly object commandLock = new object();
        public delegate void StatementsSentSuccessfullyEventHandler(AsyncDatabase db, string info);
        public event StatementsSentSuccessfullyEventHandler StatementsSentSuccessfully;
        public delegate void StatementsSendFailedEventHandler(AsyncDatabase db, Exception ex, string info);
        public event StatementsSendFailedEventHandler StatementsSendFailed;
        /// <summary>
        /// Times the current pass and is public because AsyncDatabases reads IsRunning and Elapsed
        /// for status. The image thread also resets and runs this same instance, so status reflects
        /// whichever thread ran last.
        /// </summary>
        public Stopwatch Stopwatch = new Stopwatch();
        private Stopwatch swImage = new Stopwatch();
        /// <summary>
        /// With startNow false the caller must call Start later, and anything queued before then
        /// waits.
        /// </summary>
        public AsyncDatabase(DatabaseSettingsAsync settings, bool startNow)
        {
            this.settings = settings;
            if (startNow)
            {
                Start();
            }
        }

        public override string ToString()
        {
            return settings.Host + " - " + settings.Database;
        }

        public void Start()
        {
            // Start runs only once: a second call is ignored while the statement thread exists.
            if (threadExecute != null)
                return;
            try
            {
                // If creating the data access or the command throws, the catch sets both back to
                // null and threadExecute stays null, so a later Start tries again.
                db = new DataAbstraction(DataAbstraction.enumDataAccess.MySQL, settings);
                dbCommand = db.GetCommand("");
                threadExecute = new Thread(new ThreadStart(ProcessThread));
                threadExecute.IsBackground = true;
                threadExecute.Name = "Sql " + settings?.ToString();
                threadExecute.Start();
                threadImageExecute = new Thread(new ThreadStart(ProcessThreadImage));
                threadImageExecute.IsBackground = true;
                threadImageExecute.Name = "Sql Image " + settings?.ToString();
                threadImageExecute.Start();
            }
            catch (Exception eX)
            {
                db = null;
                dbCommand = null;
            }
        }

        public void Stop()
        {
            if (threadExecute == null)
                return;
            // Aborting raises ThreadAbortException in the worker loops, which catch it and return.
            threadExecute.Abort();
            threadExecute = null;
            threadImageExecute.Abort();
            threadImageExecute = null;
            // Only the image queue and string queues 1 to 3 are emptied here; the DbCommand queue
            // keeps its entries.
            ClearImageQueue();
            ClearQueue(1);
            ClearQueue(2);
            ClearQueue(3);
        }

        public void ExecuteImageSql(ImageUpload imageUpload)
        {
            // An inactive database drops the upload instead of queueing it.
            if (settings.Active == false)
                return;
            lock (imageQueue)
                imageQueue.Enqueue(imageUpload);
        }
        public void ExecuteSql(DbCommand command)
        {
            if (settings.Active == false)
                return;
            lock (sendQueue)
                sendQueue.Enqueue(command);
        }
        public void ExecuteSql(string sql)
        {
            ExecuteSql(1, sql);
        }
        public void ExecuteSql(int queueNr, string sql)
        {
            if (settings.Active == false)
                return;
            // Queue numbers other than 1, 2 or 3 match no case, and the statement is discarded.
            switch (queueNr)
            {
                case 1:
                    lock (sendQueue1)
                        sendQueue1.Enqueue(sql);
                    break;
                case 2:
                    lock (sendQueue2)
                        sendQueue2.Enqueue(sql);
                    break;
                case 3:
                    lock (sendQueue3)
                        sendQueue3.Enqueue(sql);
                    break;
            }

        }
        public void ClearQueue(int queueNr)
        {
            // 0 selects the DbCommand queue and 1 to 3 the string queues. Any other number does
            // nothing.
            switch (queueNr)
            {
                case 0:
                    lock (sendQueue)
                        sendQueue.Clear();
                    break;
                case 1:
                    lock (sendQueue1)
                        sendQueue1.Clear();
                    break;
                case 2:
                    lock (sendQueue2)
                        sendQueue2.Clear();
                    break;
                case 3:
                    lock (sendQueue3)
                        sendQueue3.Clear();
                    break;
            }
        }

        public void ClearImageQueue()
        {
            lock (imageQueue)
                imageQueue.Clear();
        }

        internal int GetNumberStatementsInAllQueues()
        {
            // Counts only the string queues; commands waiting in the DbCommand queue are not
            // included.
            return sendQueue1.Count + sendQueue2.Count + sendQueue3.Count;
        }

        public string QueueStatistics
        {
            get
            {
                // Format is main/1/2/3. For example, "0/4/0/2" means four statements in queue 1
                // and two in queue 3.
                return sendQueue.Count.ToString() + "/" + sendQueue1.Count.ToString() + "/" + sendQueue2.Count.ToString() + "/" + sendQueue3.Count.ToString();
            }
        }
        public int MainQueueCount { get
            {
                return sendQueue.Count; 
            } 
        }

        private void ProcessThread()
        {
            while (true)
            {
                try
                {
                    // The lock covers the whole if block, so a complete pass, transaction
                    // included, runs without the image thread touching dbCommand.
                    lock (commandLock)
                    if (settings.Active && (sendQueue.Count > 0 || sendQueue1.Count > 0 || sendQueue2.Count > 0 || sendQueue3.Count > 0))
                    {
                        Stopwatch.Reset();
                        Stopwatch.Restart();
                        // The connection is closed at the end of every successful pass and
                        // reopened here at the start of the next.
                        if (dbCommand.Connection.State == System.Data.ConnectionState.Closed)
                            dbCommand.Connection.Open();
                        // Clearing first drops parameters left by the previous pass or by an image
                        // upload, before the copied ones are added.
                        dbCommand.Parameters.Clear();

                        // One transaction per pass: the up to four statements, one per queue, are
                        // committed together after the last one runs.
                        DbTransaction transaction = dbCommand.Connection.BeginTransaction();
                        dbCommand.Transaction = transaction;
                        if (sendQueue.Count > 0)
                        {
                            lock (sendQueue)
                            {
                                DbCommand c = sendQueue.Dequeue();
                                dbCommand.CommandText = c.CommandText;
                                // The queued command supplies only its text and its parameter
                                // objects, which are added to dbCommand itself.
                                foreach (var item in c.Parameters)
                                {
                                    dbCommand.Parameters.Add(item);
                                }

                            }
                            dbCommand.ExecuteNonQuery();
                        }
                        if (sendQueue1.Count > 0)
                        {
                            lock (sendQueue1)
                                dbCommand.CommandText = sendQueue1.Dequeue();
                            dbCommand.ExecuteNonQuery();
                        }
                        if (sendQueue2.Count > 0)
                        {
                            lock (sendQueue2)
                                dbCommand.CommandText = sendQueue2.Dequeue();
                            dbCommand.ExecuteNonQuery();
                        }
                        if (sendQueue3.Count > 0)
                        {
                            lock (sendQueue3)
                                dbCommand.CommandText = sendQueue3.Dequeue();

                            dbCommand.ExecuteNonQuery();
                        }
                        transaction.Commit();
                        transaction.Dispose();

                        dbCommand.Connection.Close();
                        Stopwatch.Stop();
                        var t = Stopwatch.Elapsed;
                        float elapsed = (float)t.TotalMilliseconds;
                        // Elapsed time is written as minutes, seconds and milliseconds, so 1.234 s
                        // becomes 00m01s234ms.
                        var s = String.Format("{0:D2}m{1:D2}s{2:D3}ms",
                        t.Minutes,
                        t.Seconds,
                        t.Milliseconds);
                        // Throughput uses only the length of the last statement's text. For
                        // example, 5000 characters in 250 ms gives 5 / 0.25 = 20.00 kb/s.
                        float kbSec = (dbCommand.CommandText.Length / 1000.0f) / (elapsed / 1000.0f);
                        StatementsSentSuccessfully?.Invoke(this, s + " (" + kbSec.ToString("#0.00") + "kb/s)");
                    }
                    // Sleeping 1 ms on every loop keeps the idle poll from spinning, and it runs
                    // outside the lock so the image thread can take it.
                    Thread.Sleep(1);
                }
                catch (ThreadAbortException eX)
                {
                    // Abort from Stop ends the thread here.
                    return;
                }
                catch (Exception eX)
                {
                    // The failure info reports elapsed milliseconds and throughput. A zero elapsed
                    // time makes the float division give infinity rather than throw.
                    Stopwatch.Stop();
                    float elapsed = Stopwatch.ElapsedMilliseconds;
                    float kbSec = (dbCommand.CommandText.Length / 1000.0f) / (elapsed / 1000.0f);

                    StatementsSendFailed?.Invoke(this, eX, (elapsed.ToString("#0.000")) + "ms (" + kbSec.ToString("#0.00") + "kb/s)");
                    // After any failure the statements in string queues 1 to 3 are discarded, but
                    // the DbCommand queue is kept.
                    ClearQueue(1);
                    ClearQueue(2);
                    ClearQueue(3);

                    try
                    {
                        // Closing under commandLock keeps this from closing the connection while
                        // the image thread is using it. Any error from closing is ignored.
                        lock (commandLock)
                            dbCommand.Connection.Close();
                    }
                    catch (Exception exC)
                    {
                    }
                    // After a failure the loop waits one second before it polls again.
                    Thread.Sleep(1000);
                }
            }
        }
        private void ProcessThreadImage()
        {
            while (true)
            {
                try
                {
                    // This is the same lock the statement thread holds, so an upload never runs
                    // inside that thread's transaction.
                    lock (commandLock)
                    if (settings.Active && imageQueue.Count > 0)
                    {

                        Stopwatch.Reset();
                        Stopwatch.Start();
                        ImageUpload a;
                        lock (imageQueue)
                            a = imageQueue.Dequeue();
                        if (dbCommand.Connection.State == System.Data.ConnectionState.Closed)
                            dbCommand.Connection.Open();
                        dbCommand.CommandText = a.Sql;
                        dbCommand.Parameters.Clear();
                        // The upload's own parameter receives the bytes as a non-nullable input
                        // value and becomes the command's only parameter.
                        a.Parameter.Value = a.Bytes;
                        a.Parameter.Direction = System.Data.ParameterDirection.Input;
                        a.Parameter.IsNullable = false;
                        dbCommand.Parameters.Add(a.Parameter);
                        // Unlike the statement thread, this path does not close the connection
                        // after sending.
                        dbCommand.ExecuteNonQuery();

                        Stopwatch.Stop();
                        float elapsed = Stopwatch.ElapsedMilliseconds;
                        // Throughput here comes from the length of the SQL text, not from the byte
                        // count of the image.
                        float kbSec = (dbCommand.CommandText.Length / 1000.0f) / (elapsed / 1000.0f);

                        StatementsSentSuccessfully?.Invoke(this, "Image " + (elapsed.ToString("#0.000")) + "ms (" + kbSec.ToString("#0.00") + "kb/s)");

                    }
                }
                catch (ThreadAbortException eX)
                {
                    return;
                }
                catch (Exception eX)
                {
                    // Failures pass empty info text. The upload has already been dequeued and is
                    // not retried, and polling resumes after 1 ms.
                    StatementsSendFailed?.Invoke(this, eX, "");
                }
                Thread.Sleep(1);
            }
        }

        public DbCommand CreateCommand()
        {
            // Needs a successful Start, since db is created there. The returned command has no
            // connection, and its text and parameters are what ExecuteSql(DbCommand) later copies.
            return db.GetCommand("", (DbConnection)null);
        }
        public DbParameter CreateParameter(DbCommand command, string name, object value)
        {
            // Unlike AsyncDatabases.CreateParameter, this does not add the parameter to the
            // command, so the caller must add it.
            var p = command.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            return p;
        }
    }
}
