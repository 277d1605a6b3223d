namespace TorbeRo.Backup.Engine
{
    public class PostgreSQLFile
    {
    }
}
