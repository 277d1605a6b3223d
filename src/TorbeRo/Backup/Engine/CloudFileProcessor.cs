/*
 * Copies a source account's stored versions into this plan's destination. Scan loads the
 * destination history once into a lookup by history path, then walks every file in the source
 * history. It skips broken versions, versions retention would purge, and versions already recorded
 * with the same backup time. Each remaining version is counted in the plan status and raised as a
 * copy item, and pausing and cancellation are checked before each version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The scanner of a cloud-to-local plan: lists the source account's history and hands each
    /// stored version the destination's history lacks (same path and backup time) and the plan's
    /// retention keeps to the upload manager as a copy.
    /// </summary>
    public class CloudFileProcessor : BackupFileUploader
    {
        public CloudFileProcessor(object sourceAccount, BaseCloudBackupPlan plan, AccountContext context, FileIndex index,
            Guid planId, RunCancelToken cancel, PlanStatus status)
            : base(null, context, index, planId, cancel, status)
        {
            SourceAccount = sourceAccount;
            Plan = plan;
        }

        /// <summary>The source storage account, as the engine settings hold it.</summary>
        protected object SourceAccount { get; private set; }

        protected BaseCloudBackupPlan Plan { get; private set; }

        public override void Scan(PlanItems items, PlanItems excludedItems, Guid planId)
        {
            // The cast throws when the held source account is not a BaseConnection.
            BaseConnection source = (BaseConnection)SourceAccount;
            HistoryDatabase history = Context.GetDatabase();
            // ToDictionary throws if two destination files share a history path.
            Dictionary<string, TorbeRo.Backup.Engine.PlanHistory.File> copied = history.GetFiles().ToDictionary(f => f.HistoryPath);
            var retention = new RetentionTask(Plan, null, null);
            foreach (TorbeRo.Backup.Engine.PlanHistory.File file in SqliteDatabaseAccessor.GetDatabaseUtil(source, true).GetFiles())
            {
                TorbeRo.Backup.Engine.PlanHistory.File recorded;
                copied.TryGetValue(file.HistoryPath, out recorded);
                // These are the backup times retention would delete from this source file, so
                // those versions are not copied.
                var purged = new HashSet<DateTime>(retention.GetVersionsToDelete(file, !Plan.RetentionDeleteLastVersion).Select(i => i.BackupTime));
                foreach (FileVersion version in file.Versions.Where(v => !v.IsBroken))
                {
                    WaitIfPaused();
                    if (IsCanceled)
                    {
                        // Returning here skips OnCompleted, so a canceled scan never reports
                        // completion.
                        return;
                    }
                    // && binds tighter than ||, so the check against recorded versions applies
                    // only when the destination already knows the file.
                    if (purged.Contains(version.BackupDateUTC) || recorded != null && recorded.Versions.Any(v => v.BackupDateUTC == version.BackupDateUTC))
                    {
                        continue;
                    }
                    if (Status != null)
                    {
                        Status.FileCount++;
                        Status.DataSize += version.CompressedSize;
                    }
                    Raise(new EventArgs<BackupItem>(new StoredVersionCopy(source, GetConnection(), history, version)), false, true);
                }
            }
            OnCompleted();
        }
    }
}
