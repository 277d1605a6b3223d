namespace TorbeRo.Backup.Engine
{
    public class InvalidDatabaseStateException
    {
    }
}
