using System;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Restores the stored disks to a temporary machine and checks that it boots.
    /// </summary>
    public class RestoreDiskImageTestPlan : RestoreDiskImagePlan
    {
        public DiskInfoCommunication[] DiskInfo { get; set; }

        public TimeSpan CheckTime { get; set; }

        public TimeSpan FrameRate { get; set; }

        public bool InteractiveMode { get; set; }

        public string VmName { get; set; }

        /// <summary>
        /// The configured name, or one made from the plan id.
        /// </summary>
        public string GetVmName()
        {
            return string.IsNullOrEmpty(VmName) ? "RestoreTest_" + ID.ToString("N") : VmName;
        }
    }
}
