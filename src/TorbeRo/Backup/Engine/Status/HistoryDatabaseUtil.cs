using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Rebuilds an account's history database from what its storage holds.
    /// </summary>
    public class HistoryDatabaseUtil
    {
        private static event EventHandler<ProgressArgs> Progress;

        private readonly List<ConsistencyIssue> issues = new List<ConsistencyIssue>();

        public HistoryDatabaseUtil(BaseConnection connection, string databasePath)
        {
            Connection = connection;
            DatabasePath = databasePath;
        }

        public BaseConnection Connection { get; private set; }

        public string DatabasePath { get; private set; }

        public static void A(EventHandler<ProgressArgs> handler)
        {
            Progress += handler;
        }

        public static void a(EventHandler<ProgressArgs> handler)
        {
            Progress -= handler;
        }

        protected static void OnProgress(object sender, ProgressArgs args)
        {
            EventHandler<ProgressArgs> handler = Progress;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        /// <summary>
        /// Rebuilds the history from storage, limited to the given paths when not null; the
        /// callback gets the rebuilt database.
        /// </summary>
        public void A(Action<HistoryDatabase> onBuilt, IEnumerable<string> paths, bool keepOld)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removes the oldest history records that storage no longer holds.
        /// </summary>
        public void DeleteOldestHistory(Action<HistoryDatabase> onDone, IEnumerable<string> paths, bool keepOld)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Files found in storage by the last rebuild.
        /// </summary>
        public long e()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Bytes found in storage by the last rebuild.
        /// </summary>
        public long F()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Problems found by the last rebuild (e.g. files listed but not found).
        /// </summary>
        public List<ConsistencyIssue> f()
        {
            return issues;
        }
    }
}
