namespace TorbeRo.Backup.Engine
{
    public class BackupVirtualMachinesPlan
    {
    }
}
