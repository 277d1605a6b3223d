using System;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The scanner of a cloud-to-local plan: lists the source account's files and copies the new
    /// versions to the plan's destination. Reading the source account belongs to the storage design.
    /// </summary>
    public class CloudFileProcessor : BackupFileUploader
    {
        public CloudFileProcessor(object sourceAccount, BaseCloudBackupPlan plan, AccountContext context, FileIndex index,
            Guid planId, abh cancel, PlanStatus status)
            : base(null, context, index, planId, cancel, status)
        {
            SourceAccount = sourceAccount;
            Plan = plan;
        }

        /// <summary>The source storage account, as the engine settings hold it.</summary>
        protected object SourceAccount { get; private set; }

        protected BaseCloudBackupPlan Plan { get; private set; }
    }
}
