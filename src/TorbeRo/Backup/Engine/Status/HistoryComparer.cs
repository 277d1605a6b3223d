using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.PlanHistory;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Search options over one account's history database: which records a search includes and
    /// lookups of file entries by history path. The one-letter flag setters are the readable
    /// Include* properties, matched by the order both callers set them in (BackupRunner2 and
    /// CloudRestoreEngine).
    /// </summary>
    public class HistoryComparer : AccountContext
    {
        private HistoryDatabase database;

        public HistoryComparer(BaseConnection connection, bool calculateChecksum, bool includeHybrid)
        {
            AccountConnection = connection;
            CalculateChecksum = calculateChecksum;
            IncludeHybrid = includeHybrid;
        }

        public HistoryComparer(BaseConnection connection, HistoryDatabase database)
        {
            AccountConnection = connection;
            this.database = database;
        }

        public BaseConnection AccountConnection { get; private set; }

        public string AccountPath
        {
            get { return AccountConnection == null ? null : AccountConnection.BackupPath; }
        }

        public string AccountInfo
        {
            get { return AccountConnection == null ? null : AccountConnection.DisplayName; }
        }

        public bool CalculateChecksum { get; private set; }

        public bool IncludeHybrid { get; private set; }

        public int BatchSize { get; set; }

        /// <summary>
        /// The plan whose history this comparer reads, when known.
        /// </summary>
        public Guid PlanId { get; set; }

        public bool IncludeAccountId { get; set; }

        public bool IncludeBackupId { get; set; }

        public bool IncludeRestore { get; set; }

        public bool IncludeDir { get; set; }

        public bool IncludeFile { get; set; }

        public bool IncludeWithDeletedStatus { get; set; }

        public bool IsPeriodUnion { get; set; }

        public bool IgnoreExcludedItems { get; set; }

        public bool IncludeBackupsWithSmallerID { get; set; }

        public bool UseVersionHistory { get; set; }

        public bool UseDeletedVersions { get; set; }

        public bool UseBrokenVersions { get; set; }

        public bool UseDifferential { get; set; }

        public bool UseBlockLevel { get; set; }

        public bool UseArchives { get; set; }

        public bool UseFolders { get; set; }

        public bool UseEncryptedNames { get; set; }

        public void SetIncludeAccountId(bool value)
        {
            IncludeAccountId = value;
        }

        public void SetIncludeBackupId(bool value)
        {
            IncludeBackupId = value;
        }

        public void SetIncludeRestore(bool value)
        {
            IncludeRestore = value;
        }

        public void SetIncludeDir(bool value)
        {
            IncludeDir = value;
        }

        public void SetIncludeFile(bool value)
        {
            IncludeFile = value;
        }

        public void SetIncludeWithDeletedStatus(bool value)
        {
            IncludeWithDeletedStatus = value;
        }

        public void SetIsPeriodUnion(bool value)
        {
            IsPeriodUnion = value;
        }

        public void B(bool value)
        {
            IgnoreExcludedItems = value;
        }

        public void g(bool value)
        {
            IncludeBackupsWithSmallerID = value;
        }

        public override BaseConnection GetConnection()
        {
            return AccountConnection;
        }

        public override HistoryDatabase GetDatabase()
        {
            return B();
        }

        public BaseConnection GetConnectionProvider()
        {
            return AccountConnection;
        }

        public string GetKey()
        {
            return AccountPath;
        }

        public bool IsSimple()
        {
            return !IncludeHybrid;
        }

        /// <summary>
        /// The history database of the account, opened on first use.
        /// </summary>
        public HistoryDatabase B()
        {
            if (database == null)
            {
                database = SqliteDatabaseAccessor.GetDatabaseUtil(AccountConnection, false);
            }
            return database;
        }

        /// <summary>
        /// The folder tree of the history: a root folder whose subfolders follow the history paths.
        /// </summary>
        public HistoryTree GetHistoryTree()
        {
            var root = new HistoryTree { Owner = this, HistoryPath = string.Empty };
            foreach (File file in B().GetFiles())
            {
                HistoryTree folder = root;
                string[] parts = file.HistoryPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    string folderPath = string.Join("/", parts, 0, i + 1);
                    HistoryTree sub = folder.Folders.FirstOrDefault(f => f.HistoryPath == folderPath);
                    if (sub == null)
                    {
                        sub = new HistoryTree { Owner = this, HistoryPath = folderPath, Id = FolderId(folderPath) };
                        folder.Folders.Add(sub);
                    }
                    folder = sub;
                }
                folder.Files.Add(ToEntry(file));
            }
            return root;
        }

        /// <summary>
        /// The file entry with its versions, or null when the history has no such file.
        /// </summary>
        public BackupFileEntry GetFileEntry(string historyPath)
        {
            File file = B().GetFile(StoredForm(historyPath));
            return file == null ? null : ToEntry(file);
        }

        /// <summary>
        /// The file entries at a history path or under it (a file or a folder), in any path form.
        /// </summary>
        public List<BackupFileEntry> FilesUnder(string historyPath)
        {
            string root = StoredForm(historyPath).TrimEnd('/');
            return B().GetFiles().Where(f => f.HistoryPath == root || f.HistoryPath.StartsWith(root + "/", StringComparison.Ordinal))
                .Select(ToEntry).ToList();
        }

        /// <summary>
        /// A history path as the history stores it, '/' separated from a leading '/': the form
        /// HistoryPathHelper gives ("C\a" or "home\me\a") reads as "/C/a" or "/home/me/a".
        /// </summary>
        internal static string StoredForm(string historyPath)
        {
            return "/" + historyPath.Replace('\\', '/').Replace(":", string.Empty).TrimStart('/');
        }

        public BackupFileEntry Find(string historyPath)
        {
            return GetFileEntry(historyPath);
        }

        public BackupFileEntry FindEntry(string historyPath)
        {
            return GetFileEntry(historyPath);
        }

        public BackupFileEntry GetEntry(string historyPath)
        {
            return GetFileEntry(historyPath);
        }

        public BackupFileEntry GetBddf(string historyPath)
        {
            return GetFileEntry(historyPath);
        }

        /// <summary>
        /// Size of the data the history holds for this account (cost estimate).
        /// </summary>
        public long H(bool includeAllVersions)
        {
            return includeAllVersions ? B().A(true) : B().GetFiles().Sum(f => f.LastVersion.CompressedSize);
        }

        /// <summary>
        /// Drops cached lookups so the next search reads the database again.
        /// </summary>
        public void Reset()
        {
            Refresh();
        }

        /// <summary>
        /// Nothing is cached: every lookup reads the database.
        /// </summary>
        public override void Refresh()
        {
        }

        /// <summary>
        /// Folders are not rows of the history (HistoryDatabase), so there are none to make.
        /// </summary>
        public override void CreateFolders()
        {
        }

        public void InitRestoreClient()
        {
            B();
        }

        public void Close()
        {
            database = null;
        }

        /// <summary>
        /// Folders are not rows, so a folder's id is a hash of its path (64-bit FNV-1a): the trees
        /// of two databases give one folder the same id.
        /// </summary>
        private static long FolderId(string folderPath)
        {
            ulong hash = 14695981039346656037;
            foreach (char c in folderPath)
            {
                hash = unchecked((hash ^ c) * 1099511628211);
            }
            return unchecked((long)hash);
        }

        private BackupFileEntry ToEntry(File file)
        {
            var entry = new BackupFileEntry(this, file.HistoryPath) { Id = file.DBId, DeletedDateUTC = file.DeletedDateUTC };
            entry.Versions.AddRange(file.Versions.Select(v => new FileVersionRecord(this, v)));
            return entry;
        }
    }
}
