namespace TorbeRo.Backup.Engine
{
    public class ImageDiskContainer
    {
    }
}
