using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Checks the backups of one database against a retention policy and raises FileFound for
    /// each backup to delete.
    /// </summary>
    public class RetentionChecker
    {
        private EventHandler<EventArgs<DeleteOperation>> fileFound;

        public RetentionChecker(RetentionPolicy policy, BaseConnection connection)
        {
            Policy = policy;
            Connection = connection;
        }

        public RetentionPolicy Policy { get; private set; }

        public BaseConnection Connection { get; private set; }

        public void AddFileFoundHandler(EventHandler<EventArgs<DeleteOperation>> handler)
        {
            fileFound += handler;
        }

        /// <summary>
        /// A backup chain (a full and the backups made on it) goes whole: beyond the newest
        /// RetentionNumberOfVersions chains (when above 0), or when its last backup is older than
        /// RetentionTime (when above 0). The newest chain stays; default settings delete nothing.
        /// </summary>
        public void Check(DatabaseHistory history)
        {
            BaseBackupPlan plan = Policy as BaseBackupPlan;
            if (plan == null || plan.RetentionUseDefaultSettings)
            {
                return;
            }
            history.LoadHistory();
            HistoryDatabase database = SqliteDatabaseAccessor.GetDatabaseUtil(Connection, false);
            var comparer = new HistoryComparer(Connection, database);
            List<HistoryEntry> newestFirst = history.FullHistory.OrderByDescending(e => e.Date).ToList();
            for (int i = 1; i < newestFirst.Count; i++)
            {
                DateTime last = newestFirst[i].Versions.Max(v => v.BackupTime).ToUniversalTime();
                if ((plan.RetentionNumberOfVersions > 0 && i >= plan.RetentionNumberOfVersions) ||
                    (plan.RetentionTime > TimeSpan.Zero && DateTime.UtcNow - last > plan.RetentionTime))
                {
                    foreach (BackupFileInfo file in newestFirst[i].Versions)
                    {
                        fileFound?.Invoke(this, new EventArgs<DeleteOperation>(new BrowseItem(new FileVersionRecord(comparer, database.GetVersion(file.Id)))));
                    }
                }
            }
        }
    }
}
