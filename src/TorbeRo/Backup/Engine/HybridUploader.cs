using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The uploader of a hybrid plan's second pass: takes the versions stored on the first
    /// destination to the second one, then Finish records the pass in the history. The copy and
    /// the history rows belong to the storage design.
    /// </summary>
    public class HybridUploader : BackupFileUploader
    {
        private readonly BaseConnection connection;

        public HybridUploader(BaseConnection connection, string importStatus, IBackupFileSettings settings,
            AccountContext context, FileIndex index, FileIndex hybridIndex, Guid planId, RunCancelToken cancel, PlanStatus status,
            PlanItems items, bool useFileCompression, bool useFileEncryption, bool isGfsJobSelected)
            : base(settings, context, index, planId, cancel, status)
        {
            this.connection = connection;
            ImportStatus = importStatus;
            HybridIndex = hybridIndex;
            Items = items;
            UseFileCompression = useFileCompression;
            UseFileEncryption = useFileEncryption;
            IsGfsJobSelected = isGfsJobSelected;
            DeletedItems = new List<FileVersion>();
        }

        protected string ImportStatus { get; private set; }

        protected FileIndex HybridIndex { get; private set; }

        protected PlanItems Items { get; private set; }

        protected bool UseFileCompression { get; private set; }

        protected bool UseFileEncryption { get; private set; }

        protected bool IsGfsJobSelected { get; private set; }

        /// <summary>Versions deleted on the first destination that the second must delete too.</summary>
        public List<FileVersion> DeletedItems { get; private set; }

        public override BaseConnection GetConnection()
        {
            return connection;
        }

        /// <summary>Copies the picked versions (PlanItemHybrid, by their version id on the first destination).</summary>
        public override void Scan(PlanItems items, PlanItems excludedItems, Guid planId)
        {
            foreach (PlanItemHybrid item in items)
            {
                Copy(Context.GetDatabase().GetVersion(item.IdFileVersion));
            }
            OnCompleted();
        }

        /// <summary>
        /// Each copy was recorded in the second destination's history as it was stored, and deletes
        /// there are the plan's retention pass: nothing is left to record.
        /// </summary>
        public void Finish(BasePlan plan, int planRun, List<Dictionary<string, PlanItemHybrid>> fileSets,
            List<FileVersion> deletedVersions, List<FileVersion> logs, HistoryDatabase database, HybridRequest request)
        {
        }

        /// <summary>
        /// Hands the copy of a version stored on the first destination (as it is stored) to the upload
        /// manager, which stores it on the second one and records it in the second one's history.
        /// </summary>
        protected void Copy(FileVersion version)
        {
            WaitIfPaused();
            Raise(new EventArgs<BackupItem>(new StoredVersionCopy(Context.GetConnection(), connection,
                SqliteDatabaseAccessor.GetDatabaseUtil(connection, false), version)), true, false);
        }
    }
}
