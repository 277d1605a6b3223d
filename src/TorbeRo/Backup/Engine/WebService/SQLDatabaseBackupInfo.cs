/*
 * Result of one SQL Server database in a run: its backup type, message, result and size.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class SQLDatabaseBackupInfo
    {
        public SQLBackupType BackupType { get; set; }

        public string DatabaseName { get; set; }

        public string Message { get; set; }

        public ActionCommandResult Result { get; set; }

        public long Size { get; set; }
    }
}
