namespace TorbeRo.Backup.Engine
{
    public class DiskFileLocator
    {
    }
}
