namespace TorbeRo.Backup.Engine
{
    public class HostConnection
    {
    }
}
