/*
 * Groups a database's stored versions into chains, each opened by a full backup. LoadHistory needs
 * the three-argument constructor, which sets the history database and the folder it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The backup chains of one database: FullHistory as stored in the destination, ShortHistory as
    /// recorded locally (versions made but maybe not uploaded yet).
    /// </summary>
    public class DatabaseHistory
    {
        private readonly HistoryDatabase database;
        private readonly string historyFolder;

        public DatabaseHistory(string databaseName)
        {
            DatabaseName = databaseName;
            FullHistory = new List<HistoryEntry>();
            ShortHistory = new List<HistoryEntry>();
        }

        public DatabaseHistory(string databaseName, HistoryDatabase database, string instanceName)
            : this(databaseName)
        {
            this.database = database;
            historyFolder = PathResolver.GetHistoryPath(instanceName, databaseName, string.Empty);
        }

        public string DatabaseName { get; private set; }

        public List<HistoryEntry> FullHistory { get; private set; }

        public List<HistoryEntry> ShortHistory { get; private set; }

        /// <summary>
        /// Reads both histories from the history database, oldest chain first: each full backup
        /// starts a chain, the differential and log backups after it join it (times are local).
        /// </summary>
        public void LoadHistory()
        {
            var files = new List<BackupFileInfo>();
            // An ordinal prefix match, so only files whose history path begins with this
            // database's folder are read.
            foreach (PlanHistory.File file in database.GetFiles().Where(f => f.HistoryPath.StartsWith(historyFolder, StringComparison.Ordinal)))
            {
                foreach (FileVersion version in file.Versions)
                {
                    // A version with no cloud path is marked as still local (MSSQLServer), and one
                    // with a cloud path as uploaded. Versions holds the file's total version
                    // count.
                    files.Add(new BackupFileInfo
                    {
                        Id = version.DBId,
                        DbId = version.DBId,
                        HistoryPath = file.HistoryPath,
                        BackupType = PathResolver.GetBackupType(file.HistoryPath),
                        BackupTime = version.BackupDateUTC.ToLocalTime(),
                        LastModifiedTime = version.BackupDateUTC.ToLocalTime(),
                        Size = version.CompressedSize,
                        Versions = file.Versions.Count,
                        Status = version.CloudPath == null ? MSSQLBackupFileStatus.MSSQLServer : MSSQLBackupFileStatus.Uploaded
                    });
                }
            }
            // Ties in backup time are broken by the version's database id, so the chain order is
            // stable.
            files = files.OrderBy(f => f.BackupTime).ThenBy(f => f.Id).ToList();
            Fill(ShortHistory, files);
            // Only uploaded files go in here, so a full backup not yet uploaded starts no chain,
            // and later uploaded backups join the previous uploaded full.
            Fill(FullHistory, files.Where(f => f.Status == MSSQLBackupFileStatus.Uploaded));
        }

        private static void Fill(List<HistoryEntry> chains, IEnumerable<BackupFileInfo> files)
        {
            // Clearing first means a reload replaces the chains instead of adding to them.
            chains.Clear();
            foreach (BackupFileInfo file in files)
            {
                if (file.BackupType == BackupType.Full)
                {
                    chains.Add(new HistoryEntry { Date = file.BackupTime });
                }
                // Versions older than the first full backup join no chain and are dropped. For L1,
                // F1, D1, F2, L2 in time order, the chains are F1 holding F1 and D1, and F2
                // holding F2 and L2.
                if (chains.Count > 0)
                {
                    // The second Fill overwrites Entry, so an uploaded file ends up pointing at
                    // its FullHistory chain.
                    file.Entry = chains[chains.Count - 1];
                    file.Entry.Versions.Add(file);
                }
            }
        }
    }
}
