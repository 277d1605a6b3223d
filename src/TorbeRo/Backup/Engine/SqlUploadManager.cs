namespace TorbeRo.Backup.Engine
{
    public class SqlUploadManager
    {
    }
}
