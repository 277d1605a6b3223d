namespace TorbeRo.Backup.Engine
{
    public class VmBackupException
    {
    }
}
