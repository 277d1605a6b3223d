/*
 * Passes one database backup run's details to the history database. It turns the database id into
 * a string with Convert.ToString and the backup type into its enum name, and holds no state beyond
 * the database it writes to.
 */
using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Writes the record of one database backup run into the history database.
    /// </summary>
    public class BackupHistoryRecorder
    {
        private readonly HistoryDatabase database;

        public BackupHistoryRecorder(HistoryDatabase database)
        {
            this.database = database;
        }

        public void SaveBackupHistory(string host, string name, object databaseId, string tag, OracleBackupType backupType, DateTime startUtc, DateTime endUtc, long bytes, bool compressed, bool encrypted)
        {
            database.AddDatabaseBackup(host, name, Convert.ToString(databaseId), tag, backupType.ToString(), startUtc, endUtc, bytes, compressed, encrypted);
        }
    }
}
