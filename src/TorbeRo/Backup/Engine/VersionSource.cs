using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The stored versions of one block-level file, as a BlockLevelStream reads them. GetVersion
    /// and a are one lookup: the stored version with the given index.
    /// </summary>
    public class VersionSource : IBlockLevelSource
    {
        public VersionSource(BaseConnection connection, object session, BackupVersion version, HistoryDatabase counter, RunCancelToken cancel)
        {
            Connection = connection;
            Version = version;
            History = counter;
            Cancel = cancel;
        }

        public BaseConnection Connection { get; private set; }

        public BackupVersion Version { get; private set; }

        protected HistoryDatabase History { get; private set; }

        protected RunCancelToken Cancel { get; private set; }

        /// <summary>The stored versions of the file up to Version, oldest first.</summary>
        public List<BackupVersion> Versions()
        {
            return Version.Parent.B().GetFile(Version.HistoryPath).Versions.Where(v => v.DBId <= Version.Id).Select(v => (BackupVersion)new FileVersionRecord(Version.Parent, v)).ToList();
        }

        public List<string> CloudPaths()
        {
            return Versions().Select(v => v.CloudPath).ToList();
        }

        public BackupVersion GetVersion(int index)
        {
            return Versions()[index];
        }
    }
}
