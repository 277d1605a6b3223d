namespace TorbeRo.Backup.Engine
{
    public class PostgreSQLBackupData
    {
    }
}
