using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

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
            AccountContext context, FileIndex index, FileIndex hybridIndex, Guid planId, abh cancel, PlanStatus status,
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

        public void Finish(BasePlan plan, int planRun, List<Dictionary<string, PlanItemHybrid>> fileSets,
            List<FileVersion> deletedVersions, List<FileVersion> logs, HistoryDatabase database, HybridRequest request)
        {
            throw new NotImplementedException();
        }
    }
}
