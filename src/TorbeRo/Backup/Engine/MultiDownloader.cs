namespace TorbeRo.Backup.Engine
{
    public class MultiDownloader
    {
    }
}
