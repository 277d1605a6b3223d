namespace TorbeRo.Backup.Engine
{
    public class DiskRestorer
    {
    }
}
