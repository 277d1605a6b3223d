namespace TorbeRo.Backup.Engine
{
    public interface IFileUploadItem
    {
    }
}
