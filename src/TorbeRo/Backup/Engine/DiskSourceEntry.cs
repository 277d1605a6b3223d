namespace TorbeRo.Backup.Engine
{
    public class DiskSourceEntry
    {
    }
}
