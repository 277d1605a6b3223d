namespace TorbeRo.Backup.Engine
{
    public class SqlBackupFile
    {
    }
}
