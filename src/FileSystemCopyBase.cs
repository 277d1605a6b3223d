/*
 * Restores files and directories from a DiscUtils file system image to a local destination folder.
 * A subclass first fills a shared list of (plan item, image entry) pairs through CollectPath,
 * CollectFiles or CollectDirectories, then calls RestoreCollectedItems, which walks that list in
 * collection order and recreates each entry under the restore root. Problems while collecting or
 * copying are written to ErrorReporter and Status() and do not stop the run. The restore step only
 * reads the list, so collection has to finish before it starts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils.Report;
using DiscUtils;

abstract class FileSystemCopyBase : CloudRestoreEngine {
    /// <summary>
    /// Root folder on the local side; each entry's path relative to its selected item is combined
    /// onto it.
    /// </summary>
    string _restoreFilePath;
    /// <summary>
    /// When false, a file that already exists at the target is skipped, but only when its
    /// destination directory already existed.
    /// </summary>
    bool _overrideFile;

    /// <summary>
    /// Regex whose first match is removed from a plan item's path to get that item's path inside
    /// the image.
    /// </summary>
    protected abstract string GetPathPattern();
    protected abstract override void RunBackupWork();

    protected FileSystemCopyBase(BaseRestorePlan plan, string restoreFilePath, bool overrideFile)
        : base(plan) {
        _restoreFilePath = restoreFilePath;
        _overrideFile = overrideFile;
    }

    /// <summary>
    /// Returns the live list, not a copy. A directory always comes before its own files and
    /// subdirectories.
    /// </summary>
    public List<Tuple<PlanItem, DiscFileSystemInfo>> CollectedItems
    {
        get { return _backupItems; }
    }

    protected CacheControlMode cacheControl = new DefaultCacheControl();

    private readonly List<Tuple<PlanItem, DiscFileSystemInfo>> _backupItems = new List<Tuple<PlanItem, DiscFileSystemInfo>>();

    /// <summary>
    /// An empty name means the image root. Exists is true for a file or a directory. A file is
    /// collected alone; the root or a directory is collected recursively. A path that does not
    /// exist adds nothing and reports nothing.
    /// </summary>
    protected void CollectPath(DiscFileSystem fs, string fileName, PlanItem item) {
        if (string.IsNullOrEmpty(fileName)) {
            fileName = Path.DirectorySeparatorChar.ToString();
        }

        bool isFile = fs.Exists(fileName);
        if (isFile || fileName == Path.DirectorySeparatorChar.ToString()) {
            DiscFileInfo dfi = fs.GetFileInfo(fileName);
            if (dfi.Exists && fileName != Path.DirectorySeparatorChar.ToString()) {
                CollectFiles(item, dfi);

                return;
            }

            DiscDirectoryInfo dir = fs.GetDirectoryInfo(fileName);
            CollectDirectories(item, dir);
        }
    }

    protected void CollectFiles(PlanItem item, params DiscFileInfo[] p_files) {
        foreach (var file in p_files) {
            // Skipped only when both the reparse point and sparse flags are set; either flag alone
            // is collected. The skip is reported as failed, but TotalFailedFileCount is not
            // raised.
            if ((file.Attributes & (System.IO.FileAttributes.ReparsePoint | System.IO.FileAttributes.SparseFile))
                == (System.IO.FileAttributes.ReparsePoint | System.IO.FileAttributes.SparseFile)) {
                var filePath = LocalizedStrings.Messages.SparseFile + file.FullName;
                Logger.LogWarning(filePath);

                var log = new OperationReport(Connection(), filePath, OperationTypes.Restore,
                    file.FullName, 0, CurrentPlan.ID, DateTime.UtcNow, 0);
                log.OverrideDate = DateTime.Now.ToUniversalTime();
                log.ErrorType = OperationResult.Failed;
                ErrorReporter.AddLog(log);
                continue;
            }

            var status = Status();
            // Only accepted files add to the scanned size, so skipped sparse files are not
            // counted.
            status.TotalScannedFileSize += file.Length;

            _backupItems.Add(new Tuple<PlanItem, DiscFileSystemInfo>(item, file));
        }
    }

    protected void CollectDirectories(PlanItem item, params DiscDirectoryInfo[] p_directories) {
        foreach (var dir in p_directories) {
            // Checked once per directory. Returning ends this level only; each outer loop checks
            // again before its next directory, so a partial list is kept.
            if (CancelToken.Cancelled) {
                return;
            }

            // Added before its contents so the restore loop creates the directory before copying
            // its files.
            _backupItems.Add(new Tuple<PlanItem, DiscFileSystemInfo>(item, dir));

            // Files and subdirectories are listed in separate try blocks. A failure to list one
            // still lets the other be walked, and each failure counts as one failed file.
            try {
                DiscFileInfo[] files = dir.GetFiles().ToArray();
                if (files.Length > 0) {
                    CollectFiles(item, files);
                }
            }
            catch (Exception ex) {
                Logger.LogWarning(string.Format(LocalizedStrings.Messages.WarningCantAddAllFilesFromDir, dir.FullName), ex);
                var log = new OperationReport(Connection(), ex.Message, OperationTypes.Restore,
                    dir.FullName, 0, CurrentPlan.ID, dir.LastWriteTime.ToUniversalTime(), 0);
                log.OverrideDate = DateTime.Now.ToUniversalTime();
                log.ErrorType = OperationResult.Failed;
                ErrorReporter.AddLog(log);

                Status().TotalFailedFileCount++;
                Status().Save(ExecutionStatus.Compress);
            }

            try {
                DiscDirectoryInfo[] dirs = dir.GetDirectories().ToArray();
                if (dirs.Length > 0) {
                    CollectDirectories(item, dirs);
                }
            }
            catch (Exception ex) {
                Logger.LogWarning(string.Format(LocalizedStrings.Messages.WarningCantAddAllNestedDirs, dir.FullName), ex);
                var log = new OperationReport(Connection(), ex.Message, OperationTypes.Restore,
                    dir.FullName, 0, CurrentPlan.ID, dir.LastWriteTime.ToUniversalTime(), 0);
                log.OverrideDate = DateTime.Now.ToUniversalTime();
                log.ErrorType = OperationResult.Failed;
                ErrorReporter.AddLog(log);
                Status().TotalFailedFileCount++;
                Status().Save(ExecutionStatus.Compress);
            }
        }
    }

    /// <summary>
    /// Nothing is done for an empty list, so the cache access level is left unchanged.
    /// </summary>
    protected void RestoreCollectedItems() {
        if (_backupItems.Count == 0) {
            return;
        }
        cacheControl.SetAccessLevel(CacheAccessLevel.Prepared);
        Logger.LogInfo(LocalizedStrings.Messages.InfoTotalFilesToBackup2, _backupItems.Count);
        var fileRgx = new Regex(GetPathPattern());

        foreach (Tuple<PlanItem, DiscFileSystemInfo> t in _backupItems) {
            // Checked before each entry; on interruption the status is saved as Cancelled and the
            // remaining entries are not restored.
            if (InterruptedReason != EngineInterruptedReason.None) {
                Logger.LogInfo(LocalizedStrings.Messages.InfoBackupPlanCanceled);
                Status().Save(ExecutionStatus.Cancelled);
                return;
            }

            DiscFileSystemInfo dfi = t.Item2;

            // Only the first match is removed; if nothing is left, the item is treated as the
            // image root.
            string dirPath = fileRgx.Replace(t.Item1.Path, "", 1);
            if (string.IsNullOrEmpty(dirPath)) {
                dirPath = Path.DirectorySeparatorChar.ToString();
            }

            // For the root (length 1) the prefix is empty. The entry's whole parent path is then
            // kept and only its leading separators are trimmed, so the full image tree is
            // recreated under the restore root.
            bool pathEndsWithSlash = dirPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal);
            string localPath = dirPath.Length == 1
                                   ? string.Empty
                                   : BackupPathHelper.GetDirectoryName(pathEndsWithSlash ? dirPath.TrimEnd(Path.DirectorySeparatorChar) : dirPath).TrimStart(Path.DirectorySeparatorChar, '\\'); // image paths use a backslash on every platform

            // An entry with no parent directory falls back to the root separator.
            string item1Path = BackupPathHelper.GetDirectoryName(dfi.FullName) ?? Path.DirectorySeparatorChar.ToString();
            string s = item1Path.Substring(localPath.Length);
            localPath = s.TrimStart(Path.DirectorySeparatorChar);
            var archiveDestinationPath = BackupPathHelper.Combine(_restoreFilePath, localPath);

            DateTime startDt = DateTime.Now;

            if ((dfi as DiscFileInfo) != null) {
                var localFilePath = BackupPathHelper.Combine(archiveDestinationPath, dfi.Name);
                // A missing destination directory is created from the file's parent metadata. The
                // overwrite check runs only when the directory already existed.
                if (!ArchiveStore.DirectoryExists(archiveDestinationPath)) {
                    RestoreDirectory(dfi.Parent, archiveDestinationPath);
                }
                else if (!_overrideFile && File.Exists(localFilePath)) {
                    continue;
                }

                var fileInfo = (DiscFileInfo)dfi;
                // A failed copy is logged, reported and counted, and the loop moves on to the next
                // entry.
                try {
                    RestoreFile(fileInfo, localFilePath, startDt);

                    var span = DateTime.Now - startDt;

                    var log = new OperationReport(Connection(), string.Empty, OperationTypes.Restore,
                        localFilePath, fileInfo.Length, CurrentPlan.ID, dfi.LastWriteTime.ToUniversalTime(), (int)span.TotalSeconds);
                    log.OverrideDate = DateTime.Now.ToUniversalTime();
                    ErrorReporter.AddLog(log);
                }
                catch (Exception ex) {
                    var span = DateTime.Now - startDt;
                    Logger.LogWarning(localFilePath, ex);
                    var log = new OperationReport(Connection(), ex.Message, OperationTypes.Restore,
                        localFilePath, fileInfo.Length, CurrentPlan.ID, dfi.LastWriteTime.ToUniversalTime(), (int)span.TotalSeconds);
                    log.OverrideDate = DateTime.Now.ToUniversalTime();
                    log.ErrorType = OperationResult.Failed;
                    ErrorReporter.AddLog(log);

                    Status().TotalFailedFileCount++;
                    Status().Save(ExecutionStatus.Compress);
                }
            }
            else if (t.Item2 is DiscDirectoryInfo) {
                RestoreDirectory(dfi as DiscDirectoryInfo, archiveDestinationPath);
            }
        }
    }

    /// <summary>
    /// Copies through a 16384 byte write buffer. Status is updated and saved before the streams
    /// close. The timestamps are set after disposal because closing a stream that was written to
    /// can change its last write time.
    /// </summary>
    private void RestoreFile(DiscFileInfo dfi, string fileName, DateTime startDt) {
        using (var inputFile = dfi.OpenRead())
        using (var fi = DiskFileManager.OpenWrite(fileName, 16384))
        {
            inputFile.CopyTo(fi);

            Status().LastFile = fileName;
            Status().DataSize += fi.Length;
            Status().UploadedFileSize += fi.Length;
            Status().LastFileName = fileName;
            Status().UploadedFileCount++;
            Status().FileCount++;
            Status().Save(ExecutionStatus.Compress);
        }
        try {
            DiskFileManager.SetLastWriteTimeUtc(fileName, dfi.LastWriteTimeUtc);
            DiskFileManager.SetCreationTimeUtc(fileName, dfi.CreationTimeUtc);
            DiskFileManager.SetLastAccessTimeUtc(fileName, dfi.LastAccessTimeUtc);
        } catch (ArgumentOutOfRangeException ex) {
            Logger.LogWarning(string.Format("Wrong date {0} for dir {1}", dfi.LastWriteTimeUtc, fileName), ex);
        }
    }

    /// <summary>
    /// Restore directory by disk FS iterator
    /// </summary>
    private void RestoreDirectory(DiscDirectoryInfo di, string localPath) {
        // An existing directory is left untouched, including its timestamps. Only the creation
        // time is copied from the image.
        if (ArchiveStore.DirectoryExists(localPath)) {
            return;
        }
        ArchiveStore.CreateDirectory(localPath, false);
        try {
            ArchiveStore.SetCreationTimeUtc(localPath, di.CreationTimeUtc);
        } catch (ArgumentOutOfRangeException ex) {
            Logger.LogWarning(string.Format("Wrong date {0} for dir {1}", di.LastWriteTimeUtc, localPath), ex);
        }
    }
}
