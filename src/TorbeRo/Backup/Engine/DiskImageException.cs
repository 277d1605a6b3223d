namespace TorbeRo.Backup.Engine
{
    public class DiskImageException
    {
    }
}
