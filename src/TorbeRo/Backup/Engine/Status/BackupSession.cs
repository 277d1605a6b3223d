using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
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
            bool calculateChecksum, RunCancelToken cancel, PlanStatus status, long? blockSize)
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
            Guid planId, bool calculateChecksum, RunCancelToken cancel, string importStatus, PlanStatus status, long? blockSize)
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

        /// <summary>The upload chunk size: the block size given at creation, else 1 MiB (never 0,
        /// callers divide by it).</summary>
        public long GetChunkSize()
        {
            return BlockSize ?? DefaultChunkSize;
        }

        /// <summary>True when the run found a change to back up.</summary>
        public bool IsChanged()
        {
            return Changed;
        }

        /// <summary>The hybrid search paired with this run: the delete commands are left to retention, so it has none.</summary>
        public RunMetadataView GetPairTask()
        {
            return new RunMetadataView();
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

        /// <summary>The storage path a local path is backed up to: its full path with '/' (C:\a -> /C/a).</summary>
        public string GetDestination(string path)
        {
            return "/" + System.IO.Path.GetFullPath(path).Replace('\\', '/').Replace(":", string.Empty).TrimStart('/');
        }

        /// <summary>
        /// Walks the items' files outside the excluded paths and hands each file that is new or
        /// changed (modify time or size differ from its latest version) to the upload manager.
        /// Recorded files of the items that are gone are marked deleted in the history, and
        /// unmarked when they are back. Unreadable files and folders count as failed.
        /// </summary>
        public override void Scan(PlanItems items, PlanItems excludedItems, Guid planId)
        {
            HistoryDatabase history = Context.GetDatabase();
            Dictionary<string, TorbeRo.Backup.Engine.PlanHistory.File> known = history.GetFiles().ToDictionary(f => f.HistoryPath);
            List<string> excluded = excludedItems.Select(i => GetDestination(i.Path).TrimEnd('/')).ToList();
            if (GetConnection() is FileSystemConnection)
            {
                // A destination folder inside a source folder is never backed up into itself.
                excluded.Add(GetDestination(GetConnection().GetRootFolderPath(false)).TrimEnd('/'));
            }
            List<string> roots = new List<string>();
            HashSet<string> seen = new HashSet<string>();
            foreach (PlanItem item in items)
            {
                string root = System.IO.Path.GetFullPath(item.Path);
                if (!Directory.Exists(root) && !System.IO.File.Exists(root))
                {
                    MissingPaths.Add(item.Path);
                    continue;
                }
                roots.Add(GetDestination(root).TrimEnd('/'));
                foreach (string file in Directory.Exists(root) ? FilesUnder(root, excluded) : new[] { root })
                {
                    WaitIfPaused();
                    if (IsCanceled)
                    {
                        return;
                    }
                    string historyPath = GetDestination(file);
                    if (IsUnder(historyPath, excluded) || !seen.Add(historyPath))
                    {
                        continue;
                    }
                    try
                    {
                        ScanFile(file, historyPath, history, known);
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        Failed(file, ex);
                    }
                }
            }
            foreach (TorbeRo.Backup.Engine.PlanHistory.File file in known.Values)
            {
                if (!file.DeletedDateUTC.HasValue && IsUnder(file.HistoryPath, roots) && !seen.Contains(file.HistoryPath))
                {
                    history.MarkDeleted(file.HistoryPath, SessionTime);
                }
            }
            OnCompleted();
        }

        private void ScanFile(string file, string historyPath, HistoryDatabase history,
            Dictionary<string, TorbeRo.Backup.Engine.PlanHistory.File> known)
        {
            FileInfo info = new FileInfo(file);
            if (Status != null)
            {
                Status.ScannedFileCount++;
                Status.ScannedFileSize += info.Length;
            }
            TorbeRo.Backup.Engine.PlanHistory.File recorded;
            FileVersion last = known.TryGetValue(historyPath, out recorded) ? recorded.Versions.LastOrDefault() : null;
            if (last != null && last.ModifyDateUTC == info.LastWriteTimeUtc && last.OriginalSize == info.Length)
            {
                if (recorded.DeletedDateUTC.HasValue)
                {
                    history.MarkDeleted(historyPath, null);
                }
                return;
            }
            Changed = true;
            if (Status != null)
            {
                Status.FileCount++;
                Status.DataSize += info.Length;
            }
            Raise(new EventArgs<BackupItem>(new FileVersionUpload(GetConnection(), history, file, historyPath, BackupTime)),
                false, true);
        }

        /// <summary>The files under a folder, skipping excluded and linked folders; an unreadable folder counts as failed.</summary>
        private IEnumerable<string> FilesUnder(string folder, List<string> excluded)
        {
            string[] files;
            string[] folders;
            try
            {
                files = Directory.GetFiles(folder);
                folders = Directory.GetDirectories(folder);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Failed(folder, ex);
                yield break;
            }
            foreach (string file in files)
            {
                yield return file;
            }
            // A linked folder is not entered: it may lead back up the tree (a loop) or out of the item.
            foreach (string sub in folders.Where(f => !IsUnder(GetDestination(f), excluded)
                && (System.IO.File.GetAttributes(f) & FileAttributes.ReparsePoint) == 0))
            {
                foreach (string file in FilesUnder(sub, excluded))
                {
                    yield return file;
                }
            }
        }

        /// <summary>A file or folder that could not be read: in the status's failed count and the run's error list.</summary>
        private void Failed(string path, Exception ex)
        {
            FailedCount++;
            SkippedCount++;
            if (ex is UnauthorizedAccessException)
            {
                AccessCount++;
            }
            ErrorDetails.Add(path + ": " + ex.Message);
        }

        private static bool IsUnder(string historyPath, List<string> folders)
        {
            return folders.Any(f => historyPath == f || historyPath.StartsWith(f + "/", StringComparison.Ordinal));
        }

        /// <summary>Hands a settings file to the upload manager, stored as $Settings$/storage name (a full path: its file name).</summary>
        public override void A(string localPath, string storageName)
        {
            string name = System.IO.Path.IsPathRooted(storageName) ? System.IO.Path.GetFileName(storageName) : storageName;
            Raise(new EventArgs<BackupItem>(new FileVersionUpload(GetConnection(), Context.GetDatabase(), localPath,
                "/$Settings$/" + name.Replace('\\', '/'), BackupTime)), false, true);
        }

        /// <summary>
        /// Hands a run's report (a temp file) to the upload manager, stored as $Reports$/plan id/report-run time
        /// (.json or .html by its content): one file per run, so a plan's retention keeps each.
        /// </summary>
        public override void UploadFile(string localPath, Guid planId)
        {
            string name = "report-" + BackupTime.ToString("yyyyMMdd-HHmmss-fff")
                + (System.IO.File.ReadAllText(localPath).TrimStart().StartsWith("{") ? ".json" : ".html");
            string historyPath = "/$Reports$/" + planId + "/" + name;
            Raise(new EventArgs<BackupItem>(new FileVersionUpload(GetConnection(), Context.GetDatabase(), localPath, historyPath,
                BackupTime)), false, true);
        }

        /// <summary>
        /// Hands a local file, or each file under a local folder (IFileUploadItem), to the upload
        /// manager as found items, stored under the request's history path in its stored form ('/', no ':').
        /// </summary>
        public override void BackupFile(IFileRequest request, bool wait)
        {
            string historyPath = StoredPath(request.HistoryPath);
            string[] files = request is IFileUploadItem
                ? Directory.GetFiles(request.LocalPath, "*", SearchOption.AllDirectories)
                : new[] { request.LocalPath };
            foreach (string file in files)
            {
                string path = request is IFileUploadItem
                    ? historyPath + "/" + file.Substring(request.LocalPath.TrimEnd('/', '\\').Length + 1).Replace('\\', '/')
                    : historyPath;
                Raise(new EventArgs<BackupItem>(new FileVersionUpload(GetConnection(), Context.GetDatabase(), file, path,
                    BackupTime)), true, false);
            }
        }

        /// <summary>Hands one local file to the upload handlers (a processed item) and returns its writer.</summary>
        public override BackupFileWriter A(FileRequest request, FileUploadOptions options)
        {
            var writer = new FileVersionUpload(GetConnection(), Context.GetDatabase(), request.LocalPath,
                HistoryComparer.StoredForm(request.HistoryPath), BackupTime);
            Raise(new EventArgs<BackupItem>(writer), false, true);
            return writer;
        }

        /// <summary>Hands each new or changed file under the folder to the upload manager (folders are no rows of the history).</summary>
        public void AddPathOrState(IFileUploadItem item, bool isNew)
        {
            foreach (string file in Directory.GetFiles(item.LocalPath, "*", SearchOption.AllDirectories))
            {
                CheckMoveToFolder(file, GetDestination(file), false);
            }
        }

        /// <summary>Hands the file requests a real-time pass queued (RequestQueue) to the upload manager when new or changed.</summary>
        public void AddQueuedRequests()
        {
            foreach (FileRequest request in RequestQueue.TakeAll())
            {
                CheckMoveToFolder(request.Mapping.SourcePath, request.HistoryPath, false);
            }
        }

        public void MarkAsDeleted(FilePathState state)
        {
            MarkAsDeletedForFileName(state.Path);
        }

        /// <summary>Marks the recorded file of the local path deleted at this pass's backup time.</summary>
        public void MarkAsDeletedForFileName(string path)
        {
            Context.GetDatabase().MarkDeleted(GetDestination(path), BackupTime);
        }

        /// <summary>Hands a database file to the upload manager as a processed item, stored under its history path.</summary>
        public BackupFileWriter AddDataFile(string localPath, string historyPath, DateTime createdUtc)
        {
            var upload = new FileVersionUpload(GetConnection(), Context.GetDatabase(), localPath, StoredPath(historyPath), createdUtc);
            Raise(new EventArgs<BackupItem>(upload), false, true);
            return upload;
        }

        /// <summary>Hands a (log) file to the upload manager under its history path when it is new or changed.</summary>
        public override void CheckMoveToFolder(string localPath, string historyPath, bool isFolder)
        {
            string path = StoredPath(historyPath);
            HistoryDatabase history = Context.GetDatabase();
            var known = new Dictionary<string, TorbeRo.Backup.Engine.PlanHistory.File>();
            TorbeRo.Backup.Engine.PlanHistory.File file = history.GetFile(path);
            if (file != null)
            {
                known.Add(path, file);
            }
            ScanFile(localPath, path, history, known);
        }

        /// <summary>A history path in its stored form: '/' separated, rooted, no ':'.</summary>
        private static string StoredPath(string historyPath)
        {
            return "/" + historyPath.Replace('\\', '/').Replace(":", string.Empty).TrimStart('/');
        }

        /// <summary>
        /// Hands a stream (a machine's disk) to the upload manager as a block-level version of the history
        /// path: only the blocks changed since the path's latest version are stored.
        /// </summary>
        public BackupFileWriter Upload(Stream source, string historyPath, string name, DateTime createdUtc, long length,
            UploadOptions options, long capacity)
        {
            string path = HistoryComparer.StoredForm(historyPath);
            HistoryDatabase history = Context.GetDatabase();
            FileVersion last = history.GetFile(path)?.Versions.LastOrDefault();
            var item = new BlockLevelVersionItem(history, path, source, createdUtc, GetConnection(), (BackupFileSettings)Settings,
                last?.DBId, false, false, false, GetChunkSize(), null);
            Raise(new EventArgs<BackupItem>(item), true, false);
            return item;
        }

        /// <summary>Hands one local file to the upload manager under the request's history path and returns its writer.</summary>
        public override BackupFileWriter A(IFileRequest request, bool wait)
        {
            var item = new FileVersionUpload(GetConnection(), Context.GetDatabase(), request.LocalPath,
                HistoryComparer.StoredForm(request.HistoryPath), BackupTime);
            Raise(new EventArgs<BackupItem>(item), true, false);
            return item;
        }

        protected void OnFileVersionAdded(EventArgs<FileVersionRecord> e)
        {
            FileVersionAdded?.Invoke(this, e);
            fileUploaded?.Invoke(this, e);
            OnVersionRecorded(e);
        }
    }
}
