namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A job that makes one stored block file readable (thaws it) before a restore reads it.
    /// Owner identifies the storage or plan the version belongs to.
    /// </summary>
    public class FileRestoreMessage : BackupItem
    {
        public FileRestoreMessage(object blockFile, BackupVersion version, object owner)
        {
            BlockFile = blockFile;
            Version = version;
            Owner = owner;
        }

        public object BlockFile { get; private set; }

        public BackupVersion Version { get; private set; }

        public object Owner { get; private set; }
    }
}
