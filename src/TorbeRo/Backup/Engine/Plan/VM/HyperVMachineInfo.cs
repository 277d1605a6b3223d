namespace TorbeRo.Backup.Engine.Plan.VM
{
    /// <summary>
    /// Per-machine settings of a Hyper-V backup plan.
    /// </summary>
    public class HyperVMachineInfo
    {
        public string VMName { get; set; }

        public HyperVSnapshotConfig SnapshotConfig { get; set; }
    }
}
