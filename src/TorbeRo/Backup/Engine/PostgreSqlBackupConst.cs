namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// File names of a PostgreSQL data directory and the SQL sent through psql around a
    /// file-level copy. The excluded names are lower case because callers compare them with
    /// lower-cased file names.
    /// </summary>
    public static class PostgreSqlBackupConst
    {
        public const string PostmasterPidFileName = "postmaster.pid";
        public const string BackupLabelFileName = "backup_label";
        public const string TableSpaceMapFileName = "tablespace_map";
        public const string PgStatTempFolderFileName = "pg_stat_tmp";
        public const string PgReplSlotFolderName = "pg_replslot";
        public const string PgVersionFileName = "PG_VERSION";
        public const string DataDirectoryBackupLabelFileName = "backup_label";

        public const string BackupStartCommand = "CHECKPOINT;";
        public const string BackupStartFormatCommand = "SELECT pg_backup_start('{0}', true);";
        public const string StopBackupCommand = "SELECT * FROM pg_backup_stop();";
        public const string SnapshotShadowName = "backup_{0}";
        public const string SnapshotShadowNameFormat = "yyyyMMdd_HHmmss";
    }
}
