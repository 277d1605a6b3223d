/*
 * Request to back up one local file to a history path under the run's cancel token; its values are
 * fixed when it is built.
 */
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>A request to back up one local file (or a text) to a storage path.</summary>
    public class FileRequest : IFileRequest
    {
        public FileRequest(string localPath, string historyPath, RunCancelToken cancel)
        {
            LocalPath = localPath;
            HistoryPath = historyPath;
            Cancel = cancel;
        }

        /// <summary>
        /// The history path is the mapping's destination path, and the mapping is kept; the other
        /// constructor leaves Mapping null.
        /// </summary>
        public FileRequest(string localPath, PathMapping mapping, RunCancelToken cancel)
            : this(localPath, mapping.DestinationPath, cancel)
        {
            Mapping = mapping;
        }

        public PathMapping Mapping { get; private set; }

        public string LocalPath { get; private set; }

        public string HistoryPath { get; private set; }

        public RunCancelToken Cancel { get; private set; }
    }
}
