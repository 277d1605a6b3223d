/*
 * Holds a deduplicating destination's settings for the shared connection code, and answers
 * capability and failed-file queries with fixed values that derived classes can override. Because
 * it is public, derives from BaseConnection and has a parameterless constructor, it is written to
 * accounts.xml as a DedupConnection element.
 */
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;
using CBackupCloudStorageProvider = TorbeRo.Backup.Engine.WebService.CloudStorageProvider;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    /// <summary>
    /// A deduplicating storage destination. The dedup store itself is designed with the
    /// storage jobs; until then it reports no failed files and supports no workloads.
    /// </summary>
    public class DedupConnection : BaseConnection
    {
        /// <summary>
        /// XmlSerializer skips private fields, so this value is not written to accounts.xml. It is
        /// null until SetSettings is called, and GetSettings returns it as is.
        /// </summary>
        private DedupSettings _settings;

        /// <summary>
        /// Not written to accounts.xml. It starts at 0.0, and only this class or a derived one can
        /// change it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Version DedupVersion { get; protected set; } = new Version(0, 0);

        public virtual bool IsSupportExchange
        {
            get { return false; }
        }

        public virtual bool IsSupportVM
        {
            get { return false; }
        }

        public void SetSettings(DedupSettings settings)
        {
            _settings = settings;
        }

        public override object GetSettings()
        {
            return _settings;
        }

        /// <summary>
        /// Here fromId is ignored. Each call returns a new empty list, so a caller can change it
        /// without affecting any other caller.
        /// </summary>
        public virtual List<DedupFailedFile> GetFailedFailes(long fromId)
        {
            return new List<DedupFailedFile>();
        }

        /// <summary>
        /// Does nothing here. Only an override receives the reported id range.
        /// </summary>
        public virtual void NotifyErrorsReported(long fromId, long toId)
        {
        }

        public override CBackupCloudStorageProvider GetCloudStorageProviderType
        {
            get { throw new NotImplementedException(); }
        }

        public override CloudPath GetCloudPath(CloudPathRequest request)
        {
            throw new NotImplementedException();
        }

        public override CloudPath GetCloudPath(VersionPathInfo version)
        {
            throw new NotImplementedException();
        }

        public override string GetCloudDestinationFolder(string cloudPath)
        {
            throw new NotImplementedException();
        }

        public override string GetRootFolderPath(bool includePrefix)
        {
            throw new NotImplementedException();
        }

        public override StorageServer GetServer()
        {
            throw new NotImplementedException();
        }

        public override StoredFile GetBlockLevel2File(IBackupVersion version, BlockLevelFilePurpose mode)
        {
            throw new NotImplementedException();
        }
    }
}
