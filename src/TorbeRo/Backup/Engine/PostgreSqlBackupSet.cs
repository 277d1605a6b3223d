namespace TorbeRo.Backup.Engine
{
    public class PostgreSqlBackupSet
    {
    }
}
