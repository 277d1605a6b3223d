using System;
using System.IO;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// PostgreSQL backup plan: the cluster's data directory is copied while the server runs.
    /// </summary>
    public class BackupPostgreSQLPlan : BaseBackupPlan
    {
        public string DataDirectory { get; set; }

        public string BaseDirectory { get; set; }

        public string PgHostName { get; set; }

        public int PgPort { get; set; }

        public string PgUser { get; set; }

        public string PgPassword { get; set; }

        public string PgDatabaseName { get; set; }

        /// <summary>
        /// Name of the write-ahead-log folder inside the data directory.
        /// </summary>
        public string xlogdir { get; set; }

        public string GetPsqlPath()
        {
            string name = Environment.OSVersion.Platform == PlatformID.Win32NT ? "psql.exe" : "psql";
            if (string.IsNullOrEmpty(BaseDirectory))
            {
                return name;
            }
            return Path.Combine(Path.Combine(BaseDirectory, "bin"), name);
        }

        /// <summary>
        /// True when no server runs on the data directory (no postmaster.pid).
        /// </summary>
        public bool CheckRepositoryServiceIsOff()
        {
            return string.IsNullOrEmpty(DataDirectory) || !File.Exists(Path.Combine(DataDirectory, "postmaster.pid"));
        }
    }
}
