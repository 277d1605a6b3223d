namespace TorbeRo.Backup.Engine
{
    public class Image
    {
    }
}
