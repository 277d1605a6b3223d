namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A history record (file or folder) to delete as a whole.
    /// </summary>
    public class HistoryItem : BackupItem
    {
        public HistoryItem(string historyPath)
        {
            HistoryPath = historyPath;
        }

        public string HistoryPath { get; private set; }
    }
}
