using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Finds the versions of a plan's history that its retention settings let go. Per file, the
    /// newest RetentionNumberOfVersions (when above 0) are kept and versions stored longer ago
    /// than RetentionTime (when above 0) go; the newest version stays unless
    /// RetentionDeleteLastVersion. A file found deleted at the source loses all its versions
    /// RetentionDelay after that (when above 0), and is a delayed item until then. A plan on
    /// the default retention settings deletes nothing.
    /// </summary>
    public class RetentionTask : RetentionRequest
    {
        public RetentionTask(SettingsBase settings, HistoryComparer history, Mutex counters)
        {
            Settings = settings;
            History = history;
            Counters = counters;
            HybridDeleteFileSettings hybrid = settings as HybridDeleteFileSettings;
            SettingsBase own = hybrid != null ? hybrid.DeleteLocalSettings : settings;
            // A BackupPlanSettings (an EC2 backup's stored files) holds the same retention values as a plan.
            BackupPlanSettings values = own as BackupPlanSettings;
            Plan = values == null ? own as BaseBackupPlan : new BaseBackupPlan
            {
                RetentionUseDefaultSettings = values.RetentionUseDefaultSettings, RetentionDeleteLastVersion = values.RetentionDeleteLastVersion,
                RetentionDelay = values.RetentionDelay, RetentionTime = values.RetentionTime, RetentionNumberOfVersions = values.RetentionNumberOfVersions
            };
            if (Plan != null && !Plan.RetentionUseDefaultSettings && Plan.RetentionDelay > TimeSpan.Zero)
            {
                DeletionDelay = Plan.ActualRetentionDelay;
            }
        }

        public SettingsBase Settings { get; private set; }

        public HistoryComparer History { get; private set; }

        public Mutex Counters { get; private set; }

        private BaseBackupPlan Plan { get; set; }

        public override IEnumerable<BrowseItem> GetDeleteItems()
        {
            if (Plan == null)
            {
                yield break;
            }

            foreach (File file in History.GetDatabase().GetFiles())
            {
                if (CancelToken != null && CancelToken.Cancelled)
                {
                    yield break;
                }

                OnHeartbeat();
                foreach (BrowseItem item in GetVersionsToDelete(file, !Plan.RetentionDeleteLastVersion))
                {
                    yield return item;
                }
            }
        }

        public IEnumerable<BrowseItem> GetVersionsToDelete(File file, bool keepLastVersion)
        {
            if (Plan == null || Plan.RetentionUseDefaultSettings || file.Versions.Count == 0)
            {
                return Enumerable.Empty<BrowseItem>();
            }

            DateTime now = DateTime.UtcNow;
            List<FileVersion> newestFirst = file.Versions.OrderByDescending(v => v.BackupDateUTC).ThenByDescending(v => v.DBId).ToList();
            if (file.DeletedDateUTC.HasValue && Plan.RetentionDelay > TimeSpan.Zero)
            {
                if (file.DeletedDateUTC.Value + Plan.RetentionDelay <= now)
                {
                    return newestFirst.Select(ToItem).ToList();
                }
                AddDelayedItem(new RetentionItem(file.HistoryPath, newestFirst[0].CompressedSize, file.DeletedDateUTC.Value));
            }

            return newestFirst
                .Where((v, index) => (index > 0 || !keepLastVersion) &&
                    ((Plan.RetentionNumberOfVersions > 0 && index >= Plan.RetentionNumberOfVersions) ||
                     (Plan.RetentionTime > TimeSpan.Zero && now - v.BackupDateUTC > Plan.RetentionTime)))
                .Select(ToItem)
                .ToList();
        }

        private BrowseItem ToItem(FileVersion version)
        {
            return new BrowseItem(new FileVersionRecord(History, version));
        }
    }
}
