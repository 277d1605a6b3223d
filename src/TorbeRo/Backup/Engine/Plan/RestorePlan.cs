/*
 * Holds the settings of a file restore: what to restore (Items and Versions), where it goes
 * (Destination or the original location), and how existing files, permissions, dates, deleted
 * files and lost revisions are handled. The constructor starts both lists empty so that items and
 * versions can be added at once.
 */
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// File restore plan (also the base of the disk-image and VM restore plans).
    /// </summary>
    public class RestorePlan : BaseRestorePlan
    {
        public RestorePlan()
        {
            Items = new PlanItems();
            Versions = new List<RestoreVersionItem>();
        }

        public RestorePlanType RestorePlanType { get; set; }

        public RestoreType RestoreType { get; set; }

        public PlanItems Items { get; set; }

        public List<RestoreVersionItem> Versions { get; set; }

        public string Destination { get; set; }

        public bool RestoreToOriginalLocation { get; set; }

        public bool RestoreNTFSPermissions { get; set; }

        public bool RenameExistingFilesBeforeOverride { get; set; }

        public bool OnlyNewFiles { get; set; }

        /// <summary>
        /// OverwriteExisting, SkipExistingFiles, OnlyNewFiles and RenameExistingFilesBeforeOverride
        /// are independent flags, and nothing in this class keeps them exclusive.
        /// </summary>
        public bool OverwriteExisting { get; set; }

        public bool SkipExistingFiles { get; set; }

        public bool UseBackupDate { get; set; }

        public bool RestoreFromPointInTime { get; set; }

        public bool RestoreDeletedFiles { get; set; }

        public bool SkipLostRevisions { get; set; }
    }
}
