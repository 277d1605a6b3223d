namespace TorbeRo.Backup.Engine
{
    public class BuilderDiskImage
    {
    }
}
