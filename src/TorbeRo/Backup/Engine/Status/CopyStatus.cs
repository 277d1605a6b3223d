using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Status of a plan that copies whole images or machines: adds synthetic and machine counts.
    /// </summary>
    public class CopyStatus : PlanStatus
    {
        public CopyStatus()
        {
        }

        public CopyStatus(Guid planId)
            : base(planId)
        {
        }

        public long SyntheticSize { get; set; }

        public int VmCount { get; set; }

        public int UploadedVmCount { get; set; }
    }
}
