namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A stored version picked for deletion (retention) or restore. Run by the delete queue, it
    /// deletes the stored data on the version's connection, then the version's history row.
    /// </summary>
    public class BrowseItem : DeleteOperation
    {
        public BrowseItem(BackupVersion version)
        {
            Connection = version.Owner == null ? null : version.Owner.GetConnection();
            Version = version;
            HistoryPath = version.HistoryPath;
            FileSize = version.CompressedSize;
            BackupTime = version.BackupDateUTC;
        }

        public BackupVersion Version { get; private set; }

        public override void Execute()
        {
            Connection.DeleteStoredVersion(((FileVersionRecord)Version).Record.CloudPath);
            Version.Owner.GetDatabase().DeleteVersion(Version.Id);
        }
    }
}
