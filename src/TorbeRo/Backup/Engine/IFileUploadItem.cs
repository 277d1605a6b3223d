namespace TorbeRo.Backup.Engine
{
    /// <summary>A request to back up a local folder (with its content) to a storage path.</summary>
    public interface IFileUploadItem : IFileRequest
    {
    }
}
