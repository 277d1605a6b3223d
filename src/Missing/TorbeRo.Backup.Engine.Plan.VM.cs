namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class HyperVSnapshotConfig
    {
    }

    public class BackupVirtualMachinesHyperVPlan
    {
    }

    public class BackupVirtualMachinesESXiPlan
    {
    }

    public class VmConfigSource
    {
    }

    public class VMBackupData
    {
    }
    public class HyperVBackupData
    {
    }
}
