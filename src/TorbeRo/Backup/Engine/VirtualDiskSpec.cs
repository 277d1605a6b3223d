namespace TorbeRo.Backup.Engine
{
    public class VirtualDiskSpec
    {
    }
}
