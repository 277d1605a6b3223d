/*
 * Kind of object a notification reports; the VM backup engine reports VirtualMachine. Values are
 * numbered by position.
 */
namespace TorbeRo.Client.SG.MBS
{
    public enum BackupObjectTypes
    {
        SGPlan,
        File,
        Disk,
        DiskImageBackup,
        SystemImageFile,
        BBDiskImageItemsPlan,
        Exchange,
        SQL,
        SqlServer,
        MsSql,
        VirtualMachine,
        VMWare,
        WmVirtualMachine,
        HyperV,
        BOT_HyperV,
        Instance
    }
}
