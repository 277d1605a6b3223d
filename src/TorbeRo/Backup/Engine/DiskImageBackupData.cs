namespace TorbeRo.Backup.Engine
{
    public class DiskImageBackupData
    {
    }
}
