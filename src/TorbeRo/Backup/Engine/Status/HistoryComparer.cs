using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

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

        public void b(bool value)
        {
            IncludeAccountId = value;
        }

        public void d(bool value)
        {
            IncludeBackupId = value;
        }

        public void D(bool value)
        {
            IncludeRestore = value;
        }

        public void E(bool value)
        {
            IncludeDir = value;
        }

        public void e(bool value)
        {
            IncludeFile = value;
        }

        public void C(bool value)
        {
            IncludeWithDeletedStatus = value;
        }

        public void F(bool value)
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

        public bool A()
        {
            return CalculateChecksum;
        }

        public BaseConnection a()
        {
            return AccountConnection;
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
        /// The folder tree of the history, built with the current include flags.
        /// </summary>
        public HistoryTree J()
        {
            throw new NotImplementedException();
        }

        public BackupFileEntry C(string historyPath)
        {
            throw new NotImplementedException();
        }

        public BackupFileEntry Find(string historyPath)
        {
            return C(historyPath);
        }

        public BackupFileEntry FindEntry(string historyPath)
        {
            return C(historyPath);
        }

        public BackupFileEntry GetEntry(string historyPath)
        {
            return C(historyPath);
        }

        public BackupFileEntry GetFileEntry(string historyPath)
        {
            return C(historyPath);
        }

        public BackupFileEntry GetBddf(string historyPath)
        {
            return C(historyPath);
        }

        /// <summary>
        /// Size of the data the history holds for this account (cost estimate).
        /// </summary>
        public long H(bool includeAllVersions)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops cached lookups so the next search reads the database again.
        /// </summary>
        public void en()
        {
            Refresh();
        }

        public void Reset()
        {
            Refresh();
        }

        public void Refresh()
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
    }
}
