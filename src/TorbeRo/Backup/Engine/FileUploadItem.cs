namespace TorbeRo.Backup.Engine
{
    /// <summary>A request to back up a local folder to a storage path.</summary>
    public class FileUploadItem : IFileUploadItem
    {
        public FileUploadItem(string localPath, string historyPath, abh cancel)
        {
            LocalPath = localPath;
            HistoryPath = historyPath;
            Cancel = cancel;
        }

        public FileUploadItem(string localPath, PathMapping mapping, abh cancel)
            : this(localPath, mapping.DestinationPath, cancel)
        {
            Mapping = mapping;
        }

        public PathMapping Mapping { get; private set; }

        public string LocalPath { get; private set; }

        public string HistoryPath { get; private set; }

        public abh Cancel { get; private set; }
    }
}
