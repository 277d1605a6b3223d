/*
 * Report of a file backup run: counts of scanned, to-back-up, copied and failed files, matching
 * data totals, purge and delete day counters, a real-time flag, import details and an optional
 * detailed report link.
 */
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationFiles : BackupNotificationBase
    {
        public long FilesCopied { get; set; }

        public long FilesFailed { get; set; }

        public long FilesScanned { get; set; }

        public long FilesToBackup { get; set; }

        public long DataCopied { get; set; }

        public long DataToBackup { get; set; }

        public long DataScanned { get; set; }

        public long DiffDataToBackup { get; set; }

        public string DetailedReportUrl { get; set; }

        public int DaysLeftToDelete { get; set; }

        public ImportBackupPlanInfo ImportBackupPlanInfo { get; set; }

        public bool IsRealTime { get; set; }

        public int DelayPurgeFiles { get; set; }

        public int DaysLeftToPurge { get; set; }

        public bool SendNotificationToEndUser { get; set; }
    }
}
