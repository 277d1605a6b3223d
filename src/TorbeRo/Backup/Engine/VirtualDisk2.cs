namespace TorbeRo.Backup.Engine
{
    public class VirtualDisk2
    {
    }
}
