namespace TorbeRo.Backup.Engine
{
    public class BaseVMBackupData
    {
    }
}
