using System;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The file index of an archive (bunch) backup, read from the archive's table of contents.</summary>
    public class ArchiveFileIndex : FileIndex
    {
        public ArchiveFileIndex(IBackupFileSettings settings, BackupStoreProvider store, string bunchName, bool fullBackup,
            ICancelable cancel)
            : base(settings, store, Guid.Empty, cancel)
        {
            BunchName = bunchName;
            FullBackup = fullBackup;
        }

        public ArchiveFileIndex(IBackupFileSettings settings, BackupStoreProvider store, string jobName, string bunchName,
            ICancelable cancel)
            : base(settings, store, Guid.Empty, cancel)
        {
            JobName = jobName;
            BunchName = bunchName;
        }

        public string JobName { get; private set; }

        public string BunchName { get; private set; }

        public bool FullBackup { get; private set; }
    }
}
