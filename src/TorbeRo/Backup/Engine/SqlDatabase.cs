namespace TorbeRo.Backup.Engine
{
    public class SqlDatabase
    {
    }
}
