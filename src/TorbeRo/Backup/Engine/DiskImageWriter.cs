namespace TorbeRo.Backup.Engine
{
    public class DiskImageWriter
    {
    }
}
