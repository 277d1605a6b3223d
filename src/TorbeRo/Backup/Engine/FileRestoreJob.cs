namespace TorbeRo.Backup.Engine
{
    public class FileRestoreJob
    {
    }
}
