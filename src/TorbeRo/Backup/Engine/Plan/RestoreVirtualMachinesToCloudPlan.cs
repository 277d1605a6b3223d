using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Restores a stored virtual machine (host, name, version) to a cloud VM or a virtual disk.
    /// </summary>
    public class RestoreVirtualMachinesToCloudPlan : RestoreDiskImagePlanBase
    {
        public HostType HostType { get; set; }

        public string HostName { get; set; }

        public string VmName { get; set; }

        public string SnaphotId { get; set; }
    }
}
