namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A stored version picked for deletion (retention) or restore.
    /// </summary>
    public class BrowseItem : BackupItem
    {
        public BrowseItem(BackupVersion version)
        {
            Version = version;
        }

        public BackupVersion Version { get; private set; }
    }
}
