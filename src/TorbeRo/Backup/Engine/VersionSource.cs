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
        public VersionSource(BaseConnection connection, object session, BackupVersion version, HistoryDatabase counter, abh cancel)
        {
            Connection = connection;
            Version = version;
            Counter = counter;
            Cancel = cancel;
        }

        public BaseConnection Connection { get; private set; }

        public BackupVersion Version { get; private set; }

        protected HistoryDatabase Counter { get; private set; }

        protected abh Cancel { get; private set; }

        /// <summary>The stored versions the version is built from (the last full one first).</summary>
        public List<FileVersion> GetChain()
        {
            List<FileVersion> versions = (Counter ?? Version.Parent.B()).GetFile(Version.HistoryPath).Versions;
            return BlockLevelVersionItem.Chain(Connection, versions, versions.First(v => v.DBId == Version.Id));
        }

        public BackupVersion GetVersion(int index)
        {
            return new FileVersionRecord(Version.Parent, GetChain()[index]);
        }

        public BackupVersion a(int index)
        {
            return GetVersion(index);
        }
    }
}
