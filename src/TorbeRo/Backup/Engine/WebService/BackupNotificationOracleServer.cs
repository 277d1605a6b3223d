/*
 * Report of an Oracle database backup: backup type, database and instance names, version string,
 * size and a single result.
 */
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationOracleServer : BackupNotificationBase
    {
        public ORABackupType BackupType { get; set; }

        public string DatabaseName { get; set; }

        public string InstanceName { get; set; }

        public string SqlVersion { get; set; }

        public long Size { get; set; }

        public ActionCommandResult Result { get; set; }
    }
}
