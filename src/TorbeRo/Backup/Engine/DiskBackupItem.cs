namespace TorbeRo.Backup.Engine
{
    public class DiskBackupItem
    {
    }
}
