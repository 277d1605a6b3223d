namespace TorbeRo.Backup.Engine
{
    public class ConnectionSettings
    {
    }
}
