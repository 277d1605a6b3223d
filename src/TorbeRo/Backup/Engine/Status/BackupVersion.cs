using System;
using System.Globalization;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// One stored version of a file.
    /// </summary>
    public class BackupVersion : BackupVersionBase, IBackupVersion
    {
        public BackupVersion()
        {
        }

        public BackupVersion(AccountContext owner)
            : base(owner as HistoryComparer)
        {
            Context = owner;
        }

        public AccountContext Context { get; private set; }

        public DateTime ModifyDateUTC { get; set; }

        public DateTime BackupDateUTC { get; set; }

        public long CompressedSize { get; set; }

        public long? OriginalSize { get; set; }

        public bool IsDifferential { get; set; }

        public bool? IsBlockLevelFullVersion { get; set; }

        public bool IsBlockLevel2 { get; set; }

        /// <summary>Where the version is stored on the account (FileVersion.CloudPath).</summary>
        public string CloudPath { get; set; }

        public HistoryComparer Parent
        {
            get { return Owner; }
        }

        public string A()
        {
            return ModifyDateUTC.ToString("u", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Opens a read session on the stored data of this version.
        /// </summary>
        public object OpenSession()
        {
            return new FileRestoreTask(Context.GetConnection(), CloudPath);
        }

        public object GetSession()
        {
            return OpenSession();
        }
    }
}
