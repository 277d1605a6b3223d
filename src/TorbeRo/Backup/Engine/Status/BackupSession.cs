using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The file uploader of a run: takes local files (or streams) to a storage path, records the
    /// versions in the history and keeps the run's failure counters. The upload of a version into
    /// the storage folder belongs to the storage design.
    /// </summary>
    public class BackupSession : BackupFileUploader
    {
        private const long DefaultChunkSize = 1024 * 1024;

        private EventHandler<EventArgs<FileVersionRecord>> fileUploaded;

        public BackupSession(IBackupFileSettings settings, AccountContext context, FileIndex index, Guid planId,
            bool calculateChecksum, abh cancel, PlanStatus status, long? blockSize)
            : base(settings, context, index, planId, cancel, status)
        {
            CalculateChecksum = calculateChecksum;
            BlockSize = blockSize;
            SkippedFileVersions = new List<FileVersion>();
            ErrorDetails = new List<string>();
            SessionTime = DateTime.UtcNow;
            BackupTime = SessionTime;
        }

        public event EventHandler<EventArgs<FileVersionRecord>> FileVersionAdded;

        protected bool CalculateChecksum { get; private set; }

        protected long? BlockSize { get; private set; }

        protected string ImportStatus { get; private set; }

        protected bool BackupNtfsPermissions { get; private set; }

        protected bool SaveDeletedDataInCloud { get; private set; }

        protected bool SaveDeletedDataAllowed { get; private set; }

        protected DateTime SessionTime { get; private set; }

        public DateTime BackupTime { get; set; }

        public List<int> ListParentFileIDToSchedule { get; set; }

        public List<FileVersion> SkippedFileVersions { get; private set; }

        public List<string> ErrorDetails { get; private set; }

        public int FailedFilesCount
        {
            get { return FailedCount; }
        }

        public int FailedFileCount
        {
            get { return FailedCount; }
        }

        public int TooLongFilesCount
        {
            get { return TooLongCount; }
        }

        public int AccessErrorCount
        {
            get { return AccessCount; }
        }

        protected int SkippedInUseCount { get; set; }

        protected bool Changed { get; set; }

        public static BackupSession Create(IBackupFileSettings settings, AccountContext context, FileIndex index,
            Guid planId, bool calculateChecksum, abh cancel, string importStatus, PlanStatus status, long? blockSize)
        {
            BackupSession session = new BackupSession(settings, context, index, planId, calculateChecksum, cancel, status,
                blockSize);
            session.ImportStatus = importStatus;
            return session;
        }

        public int GetSkippedInUseCount()
        {
            return SkippedInUseCount;
        }

        public int GetErrorsCount()
        {
            return FailedCount + ErrorDetails.Count;
        }

        public List<string> GetUnavailablePaths()
        {
            return MissingPaths;
        }

        /// <summary>
        /// Twin of <see cref="d"/>: the ESXi engine passes it where the Hyper-V engine passes d(),
        /// as the chunk size of VmTransfer.AddFile/A (despite the name, not a time).
        /// </summary>
        public long GetSessionTime()
        {
            return d();
        }

        /// <summary>The upload chunk size: the block size given at creation, else 1 MiB (never 0,
        /// callers divide by it).</summary>
        public long d()
        {
            return BlockSize ?? DefaultChunkSize;
        }

        /// <summary>True when the run found a change to back up.</summary>
        public bool IsChanged()
        {
            return Changed;
        }

        public RunMetadataView GetPairTask()
        {
            return null;
        }

        public bool AllowsEmptyFolders()
        {
            BackupFileSettings options = Settings as BackupFileSettings;
            return options == null || options.BackupEmptyFolders;
        }

        public void SetBackupNtfsPermissions(bool value)
        {
            BackupNtfsPermissions = value;
        }

        public void SetSaveDeletedDataInCloud(bool value)
        {
            SaveDeletedDataInCloud = value;
        }

        public void SetSaveDeletedDataAllowed(bool value)
        {
            SaveDeletedDataAllowed = value;
        }

        public void AddFileUploadedHandler(EventHandler<EventArgs<FileVersionRecord>> handler)
        {
            fileUploaded += handler;
        }

        /// <summary>The storage path a local path is backed up to.</summary>
        public string GetDestination(string path)
        {
            throw new NotImplementedException();
        }

        public void AddPathOrState(IFileUploadItem item, bool isNew)
        {
            throw new NotImplementedException();
        }

        public void MarkAsDeleted(FilePathState state)
        {
            throw new NotImplementedException();
        }

        public void MarkAsDeletedForFileName(string path)
        {
            throw new NotImplementedException();
        }

        public BackupFileWriter AddDataFile(string localPath, string historyPath, DateTime createdUtc)
        {
            throw new NotImplementedException();
        }

        public BackupFileWriter Upload(Stream source, string historyPath, string name, DateTime createdUtc, long length,
            UploadOptions options, long capacity)
        {
            throw new NotImplementedException();
        }

        protected void OnFileVersionAdded(EventArgs<FileVersionRecord> e)
        {
            FileVersionAdded?.Invoke(this, e);
            fileUploaded?.Invoke(this, e);
            OnVersionRecorded(e);
        }
    }
}
