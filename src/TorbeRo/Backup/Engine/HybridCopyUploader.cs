using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The hybrid uploader of a copy pass: copies the versions the first pass could not take
    /// (failed parent folders) and keeps the versions it deleted or ignored for Finish.
    /// </summary>
    public class HybridCopyUploader : HybridUploader
    {
        public HybridCopyUploader(BaseConnection connection, string importStatus, IBackupFileSettings settings,
            AccountContext context, FileIndex index, FileIndex hybridIndex, Guid planId, RunCancelToken cancel, PlanStatus status,
            PlanItems items, bool useFileCompression, bool useFileEncryption, bool isGfsJobSelected)
            : base(connection, importStatus, settings, context, index, hybridIndex, planId, cancel, status, items,
                useFileCompression, useFileEncryption, isGfsJobSelected)
        {
            DeletedEvents = new List<FileVersion>();
            IgnoredVersions = new List<FileVersion>();
        }

        public List<FileVersion> DeletedEvents { get; private set; }

        public List<FileVersion> IgnoredVersions { get; private set; }

        /// <summary>
        /// Copies the versions the run (its id is the import status text) stored on the first destination:
        /// the first pass stores there only, so they include those under the failed parent folder ids.
        /// </summary>
        public void StartFailed(List<int> failedParentIds)
        {
            HistoryDatabase database = Context.GetDatabase();
            foreach (FileVersion version in database.GetVersions(int.Parse(ImportStatus), database.GetConnectionId(Context.GetConnection()),
                database.GetConnectionId(GetConnection())))
            {
                Copy(version);
            }
            OnCompleted();
        }
    }
}
