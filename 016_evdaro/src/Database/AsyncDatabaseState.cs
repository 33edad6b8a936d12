/*
 * Snapshot of one active database for status display: its settings, how long its current pass has
 * run, and how many string statements it has waiting.
 */
using System;

namespace evdaro.Database
{
    public class AsyncDatabaseState
    {
        public DatabaseSettingsAsync DatabaseSettings;
        public TimeSpan CurrentProcessElapsed;
        public int StatementsInAllQueues;
        public AsyncDatabaseState(DatabaseSettingsAsync settings, TimeSpan elapsed, int statementsToProcess)
        {
            DatabaseSettings = settings;
            CurrentProcessElapsed = elapsed;
            StatementsInAllQueues = statementsToProcess;
        }
    }
}
