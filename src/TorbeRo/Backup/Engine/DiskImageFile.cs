namespace TorbeRo.Backup.Engine
{
    public class DiskImageFile
    {
    }
}
