/*
 * Fans each call out to a list of AsyncDatabase instances, one per settings entry, so the same
 * statements, commands and uploads are queued on every database. Their success and failure events
 * are forwarded to this class's own events. When an ISynchronizeInvoke is given and reports
 * InvokeRequired, the events are marshalled through it so handlers run on its thread. SetDatabases
 * rebuilds the list, and GetDatabaseStatus reports on the active entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;

namespace evdaro.Database
{
    public class AsyncDatabases
    {
        public List<AsyncDatabase> databases;
        public delegate void StatementsSentSuccessfullyEventHandler(AsyncDatabase db, string info);
        public event StatementsSentSuccessfullyEventHandler StatementsSentSuccessfully;
        public delegate void StatementsSendFailedEventHandler(AsyncDatabase db, Exception ex, string info);
        public event StatementsSendFailedEventHandler StatementsSendFailed;
        public virtual void OnStatementSentSuccessfully(AsyncDatabase db, string info)
        {
            var handler = StatementsSentSuccessfully;
            if (handler != null)
            {
                if (wrapper != null && wrapper.InvokeRequired)
                {
                    // Invoke is synchronous, so the database worker thread waits until the handler
                    // on the wrapper's thread has returned.
                    wrapper.Invoke((Delegate)handler, new object[] { db, info });
                }
                else
                {
                    handler(db, info);
                }
            }
        }
        public virtual void OnStatementsSendFailed(AsyncDatabase db, Exception ex, string info)
        {
            var handler = StatementsSendFailed;
            if (handler != null)
            {
                if (wrapper != null && wrapper.InvokeRequired)
                {
                    wrapper.Invoke((Delegate)handler, new object[] { db, ex, info });
                }
                else
                {
                    handler(db, ex, info);
                }
            }
        }
        /// <summary>
        /// When this is null, handlers are called directly on the worker thread that raised the
        /// event.
        /// </summary>
        System.ComponentModel.ISynchronizeInvoke wrapper;
        public AsyncDatabases(DatabaseSettingsAsync[] settings, ISynchronizeInvoke wrapper, bool startNow)
        {
            this.wrapper = wrapper;
            databases = new List<AsyncDatabase>();
            SetDatabases(settings, startNow);
        }

        /// <summary>
        /// Old instances are unsubscribed and stopped before the list is cleared, so no old worker
        /// keeps raising events through this object.
        /// </summary>
        public void SetDatabases(IList<DatabaseSettingsAsync> settings, bool startNow)
        {
            foreach (var item in databases)
            {
                item.StatementsSentSuccessfully -= AsyncDatabases_StatementsSentSuccessfully;
                item.StatementsSendFailed -= AsyncDatabases_StatementsSendFailed;
                item.Stop();
            }
            databases.Clear();
            foreach (var item in settings)
            {
                // Each database is created unstarted; starting is left to the startNow flag or a
                // later Start.
                var db = new AsyncDatabase(item, false);
                db.StatementsSentSuccessfully += AsyncDatabases_StatementsSentSuccessfully;
                db.StatementsSendFailed += AsyncDatabases_StatementsSendFailed;
                databases.Add(db);
            }
            if (startNow)
            {
                foreach (var item in databases)
                {
                    item.Start();
                }
            }
        }

        private void AsyncDatabases_StatementsSendFailed(AsyncDatabase db, Exception ex, string info)
        {
            OnStatementsSendFailed(db, ex, info);
        }

        private void AsyncDatabases_StatementsSentSuccessfully(AsyncDatabase db, string info)
        {
            OnStatementSentSuccessfully(db, info);
        }

        public void Start()
        {
            foreach (var item in databases)
            {
                item.Start();
            }
        }
        public void Stop()
        {
            foreach (var item in databases)
            {
                item.Stop();
            }
        }

        public void ExecuteImageSql(ImageUpload imageUpload)
        {
            foreach (var item in databases)
            {
                item.ExecuteImageSql(imageUpload);
            }
        }
        /// <summary>
        /// The same DbCommand object is queued on every database, and each worker copies its text
        /// and parameters when it dequeues it.
        /// </summary>
        public void ExecuteSql(DbCommand command)
        {
            foreach (var item in databases)
            {
                item.ExecuteSql(command);
            }
        }
        /// <summary>
        /// Plain statements go to queue 1 of each database.
        /// </summary>
        public void ExecuteSql(string sql)
        {
            foreach (var item in databases)
            {
                item.ExecuteSql(1, sql);
            }
        }
        public void ExecuteSql(int queueNr, string sql)
        {
            foreach (var item in databases)
            {
                item.ExecuteSql(queueNr, sql);
            }
        }

        public void ClearImageQueue()
        {
            foreach (var item in databases)
            {
                item.ClearImageQueue();
            }
        }
        public void ClearQueues(int queueNr)
        {
            foreach (var item in databases)
            {
                item.ClearQueue(queueNr);
            }
        }

        public List<AsyncDatabaseState> GetDatabaseStatus()
        {
            var res = new List<AsyncDatabaseState>();
            foreach (var item in databases)
            {
                if (item.settings.Active)
                {
                    // Elapsed is reported only while that database's stopwatch is running, and
                    // zero otherwise. The count covers string queues 1 to 3 only.
                    var st = new AsyncDatabaseState(item.settings, item.Stopwatch.IsRunning ? item.Stopwatch.Elapsed : TimeSpan.Zero, item.GetNumberStatementsInAllQueues());
                    res.Add(st);
                }
            }
            return res;
        }

        // read only one....
        public DbCommand CreateCommand()
        {
            // Uses the first database only. It throws if the list is empty, and that database must
            // have been started so that its db exists.
            return databases[0].db.GetCommand("", (DbConnection)null);
        }
        public DbParameter CreateParameter(DbCommand command, string name, object value)
        {
            var p = command.CreateParameter();
            p.ParameterName = name;
            p.Value = value;
            // Unlike AsyncDatabase.CreateParameter, this also adds the parameter to the command.
            command.Parameters.Add(p);
            return p;
        }
    }
}
