namespace TorbeRo.Backup.Engine
{
    public class Database
    {
    }
}
