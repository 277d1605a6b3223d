using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The engine's own database (not per account): runs, imports, licence sockets and the time
    /// each account's history was last synchronised.
    /// </summary>
    public class BaseDatabaseUtil
    {
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS runs (id INTEGER PRIMARY KEY, job_id TEXT NOT NULL, created_utc INTEGER NOT NULL, UNIQUE (job_id, created_utc));" +
            "CREATE TABLE IF NOT EXISTS imports (job_id TEXT PRIMARY KEY, status INTEGER NOT NULL);";

        private readonly object sync = new object();

        /// <summary>
        /// When the local history of the connection was last rebuilt from storage (local time of the
        /// copy the rebuild keeps; long ago when it never ran).
        /// </summary>
        public static DateTime A(BaseConnection connection)
        {
            return System.IO.File.GetLastWriteTime(SqliteDatabaseAccessor.GetDataBaseUtilWithOldHistoryData(connection).Path);
        }

        /// <summary>
        /// Records the socket count licensed for a host.
        /// </summary>
        public static void A(string host, int sockets)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The id of the plan's current run (the one its saved status started), recorded when first
        /// asked; 0 when the plan never saved a status. The run's start is kept in whole seconds, as
        /// some backups time their versions (e.g. a database backup named by its start).
        /// </summary>
        public int GetRunId(string jobId)
        {
            PlanStatus status = PlanStatus.Load(new Guid(jobId));
            if (status == null)
            {
                return 0;
            }
            long created = status.LastRunTime.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond;
            Run("INSERT OR IGNORE INTO runs (job_id, created_utc) VALUES (?, ?)", jobId, created);
            return Convert.ToInt32(Run("SELECT id FROM runs WHERE job_id = ? AND created_utc = ?", jobId, created));
        }

        /// <summary>When the run started (UTC ticks).</summary>
        public long GetCreationTime(int runId)
        {
            return Convert.ToInt64(Run("SELECT created_utc FROM runs WHERE id = ?", runId));
        }

        public ImportStatus GetImportStatus(string jobId)
        {
            throw new NotImplementedException();
        }

        public void UpdateImportStatus(string jobId, ImportStatus status)
        {
            Run("INSERT OR REPLACE INTO imports (job_id, status) VALUES (?, ?)", jobId, (int)status);
        }

        public void DeleteImport(string jobId)
        {
            throw new NotImplementedException();
        }

        /// <summary>Runs one statement on the engine database (&lt;settings folder&gt;/engine.db) and returns its first value.</summary>
        private object Run(string sql, params object[] values)
        {
            lock (sync)
            {
                using (DatabaseConnection db = new DatabaseConnection(System.IO.Path.Combine(EngineSettings.DefaultSettingsFolder, "engine.db"), false))
                using (DatabaseCommand command = db.Command(Schema + sql, values))
                {
                    return command.ExecuteScalar();
                }
            }
        }
    }
}
