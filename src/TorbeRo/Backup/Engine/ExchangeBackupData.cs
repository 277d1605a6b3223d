/*
 * Holds one Exchange database's backup state: the description saved as XML (names, flags, creation
 * time, file list) plus the run-time upload writers and writer components, which are marked
 * XmlIgnore. Success combines the path-not-found flag with each upload writer's result, and
 * FileCount reads the file list. HistoryDatabase.AddBackupData serializes this object into the
 * history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One Exchange database in one backup run. Saved as XML metadata next to the backup; the
    /// run-time parts (upload items, writer components) are not saved.
    /// </summary>
    public class ExchangeBackupData
    {
        public ExchangeBackupData()
        {
            // The lists start empty so Add calls and XML deserialization have a list to fill;
            // Files can still be set to null through its setter, which FileCount turns into 0.
            Files = new List<ExchangeFile>();
            Operations = new List<BackupFileWriter>();
            VSSComponents = new List<ExchangeComponentInfo>();
        }

        public string DatabaseName { get; set; }

        public string StorageGroupName { get; set; }

        public string ExchangeVersion { get; set; }

        public string HostName { get; set; }

        public bool Compressed { get; set; }

        public bool? Encrypted { get; set; }

        public DateTime CreateDateUTC { get; set; }

        public string DataFileHistoryPath { get; set; }

        public List<ExchangeFile> Files { get; set; }

        public int FileCount
        {
            get { return Files == null ? 0 : Files.Count; }
        }

        [XmlIgnore]
        public List<BackupFileWriter> Operations { get; private set; }

        [XmlIgnore]
        public BackupFileWriter DataUploadOperation { get; set; }

        [XmlIgnore]
        public List<ExchangeComponentInfo> VSSComponents { get; private set; }

        [XmlIgnore]
        public bool PathNotFoundError { get; set; }

        [XmlIgnore]
        public bool MetadataIsBackedUp { get; set; }

        [XmlIgnore]
        public bool VSSCompleteCalled { get; set; }

        /// <summary>True when the data file was found and no upload of the database failed.</summary>
        public bool Success
        {
            get
            {
                if (PathNotFoundError)
                {
                    return false;
                }
                // Locks the Operations list itself, so code that adds writers while Success runs
                // must lock the same list. An empty list gives true.
                lock (Operations)
                {
                    return Operations.All(o => !IsFailed(o.GetOperationResult()));
                }
            }
        }

        private static bool IsFailed(OperationStatus status)
        {
            // Five statuses count as failed, both Error spellings included; any other status
            // counts as not failed.
            return status == OperationStatus.Error || status == OperationStatus.error
                || status == OperationStatus.Failed || status == OperationStatus.Done_with_errors
                || status == OperationStatus.Canceled;
        }
    }
}
