namespace TorbeRo.Backup.Engine
{
    /// <summary>A request to back up one local item to a storage (history) path.</summary>
    public interface IFileRequest
    {
        string LocalPath { get; }

        string HistoryPath { get; }

        RunCancelToken Cancel { get; }
    }
}
