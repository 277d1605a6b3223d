namespace TorbeRo.Backup.Engine
{
    public class DiskImageFatalException
    {
    }
}
