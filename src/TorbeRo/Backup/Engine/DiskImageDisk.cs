namespace TorbeRo.Backup.Engine
{
    public class DiskImageDisk
    {
    }
}
