namespace TorbeRo.Backup.Engine
{
    public class SystemImageBackupData
    {
    }
}
