namespace TorbeRo.Backup.Engine
{
    public class DiskBackupInfo
    {
    }
}
