namespace TorbeRo.Backup.Engine
{
    public class SqlReBackupException
    {
    }
}
