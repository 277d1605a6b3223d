using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Restore of stored disks, either to disks/files here or to a cloud VM. The target is the
    /// one argument set that is present.
    /// </summary>
    public class RestoreDiskImagePlanBase : RestorePlan
    {
        public DiskImageRestoreTypeEnum DiskImageRestoreType { get; set; }

        public bool IsRemoteRestore { get; set; }

        public string RemoteRestorePrefix { get; set; }

        public RestoreToEC2Args RestoreToEC2 { get; set; }

        public RestoreToAzureArgs RestoreToAzure { get; set; }

        public RestoreToGCEArgs RestoreToGCE { get; set; }

        public VirtualDiskRestoreSettings RestoreToVirtualDisk { get; set; }

        public bool IsRestoreToEC2()
        {
            return RestoreToEC2 != null;
        }

        public bool IsRestoreToAzure()
        {
            return RestoreToAzure != null;
        }

        public bool IsRestoreToGoogleCloudEngine()
        {
            return RestoreToGCE != null;
        }

        public bool IsRestoreToVirtualDisk()
        {
            return RestoreToVirtualDisk != null;
        }
    }
}
