namespace TorbeRo.Backup.Engine
{
    public class PhysicalDiskImage
    {
    }
}
