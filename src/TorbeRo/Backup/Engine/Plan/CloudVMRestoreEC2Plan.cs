/*
 * Holds the settings of a restore from an EC2 instance backup: the restore kind, the new-instance
 * or temporary-instance arguments, snapshot ids, the target instance and the paths for a
 * file-level restore.
 */
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Restore of an EC2 instance backup: a new instance, volumes, or files copied through a
    /// temporary instance.
    /// </summary>
    public class CloudVMRestoreEC2Plan : BaseRestorePlan
    {
        public CloudVMRestoreEC2Plan()
        {
            // Items and ExcludedItems start as empty lists, so a new plan can take paths at once;
            // ExcludeFodlerList gets no value here and stays null until set.
            Items = new PlanItems();
            ExcludedItems = new PlanItems();
        }

        public CloudVMRestoreEC2Type RestoreTypeEC2 { get; set; }

        public RestoreToEC2Args RestoreToEC2 { get; set; }

        public Ec2TemporaryInstanceSettings RestoreToEC2TemporaryInstance { get; set; }

        public bool IsConsistentVssSnapshot { get; set; }

        public bool IsRunInstance { get; set; }

        public bool IsRemoteRestore { get; set; }

        public string[] SnapshotIds { get; set; }

        public string TargetInstanceId { get; set; }

        public string Destination { get; set; }

        public string CustomPathFileLevelRestore { get; set; }

        public string[] ExcludeFodlerList { get; set; }

        public PlanItems Items { get; set; }

        public PlanItems ExcludedItems { get; set; }
    }
}
