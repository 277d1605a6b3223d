namespace TorbeRo.Backup.Engine
{
    public class RetentionUploadTask
    {
    }
}
