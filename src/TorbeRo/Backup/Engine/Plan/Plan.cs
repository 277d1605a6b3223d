/*
 * Settings of a file backup plan, which also implements the full-backup schedule interface: the
 * paths to back up and to leave out, plus flags for archive mode, differential upload, name
 * encryption, in-use files, empty folders, permissions and deleted data. The constructor starts
 * Items and ExcludedItems as empty lists so a new plan can take paths at once.
 */
using System;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// File backup plan.
    /// </summary>
    public class Plan : BaseBackupPlan, IFullSchedule
    {
        public Plan()
        {
            Items = new PlanItems();
            ExcludedItems = new PlanItems();
        }

        public PlanItems Items { get; set; }

        public PlanItems ExcludedItems { get; set; }

        /// <summary>
        /// The constructor gives this no value, so it stays null until set, unlike the two lists
        /// above.
        /// </summary>
        public string[] ExcludeFodlerList { get; set; }

        public bool IsSimple { get; set; }

        public bool IsArchive { get; set; }

        public bool UseDifferentialUpload { get; set; }

        public bool UseFileNameEncryption { get; set; }

        public bool SkipInUseFiles { get; set; }

        public bool UseBackupOperator { get; set; }

        public bool UseIgnoreErrorsOnPathNotFound { get; set; }

        public bool BackupEmptyFolders { get; set; }

        public bool BackupNTFSPermissions { get; set; }

        public bool SaveDeletedDataInCloud { get; set; }

        public bool SaveDeletedDataAllowed { get; set; }

        public string CustomPath { get; set; }

        public bool ForceFullApplyDiffSizeCondition { get; set; }

        public long ForceFullDiffSizeCondition { get; set; }
    }
}
