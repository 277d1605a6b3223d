namespace TorbeRo.Backup.Engine
{
    public class VMWareVMBackupInfo
    {
    }
}
