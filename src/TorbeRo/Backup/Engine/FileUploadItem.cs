using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A request to back up a local folder to a storage path.</summary>
    public class FileUploadItem : FileRequest, IFileUploadItem
    {
        public FileUploadItem(string localPath, string historyPath, RunCancelToken cancel)
            : base(localPath, historyPath, cancel)
        {
        }

        public FileUploadItem(string localPath, PathMapping mapping, RunCancelToken cancel)
            : base(localPath, mapping, cancel)
        {
        }
    }
}
