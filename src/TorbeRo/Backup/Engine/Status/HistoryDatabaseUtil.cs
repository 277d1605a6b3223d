using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Rebuilds an account's history database from what its storage holds.
    /// </summary>
    public class HistoryDatabaseUtil
    {
        private static event EventHandler<ProgressArgs> Progress;

        // Name of a stored version file: its backup time in UTC (FileSystemConnection.StoreVersion).
        private const string VersionNameFormat = "yyyyMMdd-HHmmss-fff";

        private readonly List<ConsistencyIssue> issues = new List<ConsistencyIssue>();

        private long fileCount;
        private long dataSize;

        public HistoryDatabaseUtil(BaseConnection connection, string databasePath)
        {
            Connection = connection;
            DatabasePath = databasePath;
        }

        public BaseConnection Connection { get; private set; }

        public string DatabasePath { get; private set; }

        public static void AddProgressHandler(EventHandler<ProgressArgs> handler)
        {
            Progress += handler;
        }

        public static void a(EventHandler<ProgressArgs> handler)
        {
            Progress -= handler;
        }

        protected static void OnProgress(object sender, ProgressArgs args)
        {
            EventHandler<ProgressArgs> handler = Progress;
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        /// <summary>
        /// Rebuilds the history from storage, limited to the given history paths when not null; the
        /// callback gets the rebuilt database. The history is first copied aside (the old history
        /// data), then each version is matched with its stored file by stored path: a version
        /// whose file is gone is removed (and its file row with its last version), a changed size
        /// is taken from storage, and a stored version the history lacks is added. keepOld is
        /// false in every caller and changes nothing.
        /// </summary>
        public void A(Action<HistoryDatabase> onBuilt, IEnumerable<string> paths, bool keepOld)
        {
            issues.Clear();
            fileCount = 0;
            dataSize = 0;
            string root = Path.GetFullPath(Connection.GetRootFolderPath(true)).TrimEnd('/', '\\');
            var stored = new Dictionary<string, DateTime>(StringComparer.Ordinal);
            if (Directory.Exists(root))
            {
                foreach (string storedPath in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    DateTime backupTime;
                    if (DateTime.TryParseExact(Path.GetFileName(storedPath), VersionNameFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out backupTime))
                    {
                        stored[Path.GetFullPath(storedPath)] = backupTime;
                    }
                }
            }

            HistoryDatabase history = SqliteDatabaseAccessor.GetDatabaseUtil(Connection, DatabasePath, false);
            if (DatabasePath == null)
            {
                SqliteDatabaseAccessor.KeepOldHistoryData(Connection);
            }
            foreach (PlanHistory.File file in history.GetFiles().Where(f => InPaths(f.HistoryPath, paths)))
            {
                var missing = new List<FileVersion>();
                foreach (FileVersion version in file.Versions.Where(v => v.CloudPath != null))
                {
                    string storedPath = Path.GetFullPath(Connection.GetCloudDestinationFolder(version.CloudPath));
                    if (!stored.Remove(storedPath))
                    {
                        history.DeleteVersion(version.DBId);
                        missing.Add(version);
                        continue;
                    }
                    long size = new FileInfo(storedPath).Length;
                    if (size != version.CompressedSize)
                    {
                        history.SetVersionSize(version.DBId, size);
                    }
                    Count(size);
                }
                // A file that keeps other versions stays in the history tree, so its lost
                // versions are reported here; a file with none left shows as missing there.
                if (missing.Count < file.Versions.Count)
                {
                    issues.AddRange(missing.Select(v => new ConsistencyIssue(
                        Properties.Resources.error_Missing_file_in_backup_storage, v.CloudPath, v.ModifyDateUTC)));
                }
            }
            foreach (KeyValuePair<string, DateTime> found in stored)
            {
                string cloudPath = found.Key.Substring(root.Length).Replace('\\', '/');
                string historyPath = cloudPath.Substring(0, cloudPath.LastIndexOf('/'));
                if (!InPaths(historyPath, paths))
                {
                    continue;
                }
                var info = new FileInfo(found.Key);
                history.AddVersion(new FileVersion
                {
                    HistoryPath = historyPath,
                    CompressedSize = info.Length,
                    OriginalSize = info.Length,
                    ModifyDateUTC = info.LastWriteTimeUtc,
                    BackupDateUTC = found.Value,
                    CloudPath = cloudPath
                });
                Count(info.Length);
            }

            var progress = new ProgressArgs(Connection.DisplayName, 100);
            OnProgress(this, progress);
            if (progress.IsCancelRequested)
            {
                throw new OperationCanceledException();
            }
            if (onBuilt != null)
            {
                onBuilt(history);
            }
        }

        /// <summary>
        /// Removes the oldest history records that storage no longer holds (after a purge outside
        /// the history, e.g. the Oracle engine's), and records what it holds new: a rebuild.
        /// </summary>
        public void DeleteOldestHistory(Action<HistoryDatabase> onDone, IEnumerable<string> paths, bool keepOld)
        {
            A(onDone, paths, keepOld);
        }

        /// <summary>
        /// Files found in storage by the last rebuild.
        /// </summary>
        public long GetFileCount()
        {
            return fileCount;
        }

        /// <summary>
        /// Bytes found in storage by the last rebuild.
        /// </summary>
        public long GetDataSize()
        {
            return dataSize;
        }

        /// <summary>
        /// Problems found by the last rebuild (e.g. files listed but not found).
        /// </summary>
        public List<ConsistencyIssue> GetIssues()
        {
            return issues;
        }

        private void Count(long size)
        {
            fileCount++;
            dataSize += size;
        }

        private static bool InPaths(string historyPath, IEnumerable<string> paths)
        {
            return paths == null || paths.Any(p => historyPath.StartsWith(p, StringComparison.OrdinalIgnoreCase));
        }
    }
}
