namespace TorbeRo.Backup.Engine
{
    public class Downloader
    {
    }
}
