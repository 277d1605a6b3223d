namespace TorbeRo.Backup.Engine
{
    public class FileUploadItem
    {
    }
}
