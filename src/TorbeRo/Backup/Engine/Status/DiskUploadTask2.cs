namespace TorbeRo.Backup.Engine.Status
{
    public class DiskUploadTask2
    {
    }
}
