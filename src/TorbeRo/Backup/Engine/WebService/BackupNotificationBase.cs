/*
 * Fields shared by every run report sent to the notification web service. The Exchange, file,
 * Oracle, SQL Server, system image and VMware reports derive from it.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    /// <summary>
    /// Common part of the run reports sent to the notification web service.
    /// </summary>
    public class BackupNotificationBase
    {
        public string ComputerName { get; set; }

        public string PlanName { get; set; }

        /// <summary>
        /// Run time and duration are plain strings, so their format is set by whoever fills the
        /// report.
        /// </summary>
        public string RunOn { get; set; }

        public string Duration { get; set; }

        public string BuildNumber { get; set; }

        public string UserEmail { get; set; }

        public string Serial { get; set; }

        public BackupStatuses BackupStatus { get; set; }

        public string Message { get; set; }

        public CloudStorageProvider StorageProvider { get; set; }

        /// <summary>
        /// Each command slot carries its own command text, error message and result.
        /// </summary>
        public ActionCommandInfo PreBackupCommand { get; set; }

        public ActionCommandInfo PostBackupCommand { get; set; }

        public BackupObjectTypes BackupObjectType { get; set; }

        public PlanTypes PlanType { get; set; }

        public string BucketName { get; set; }

        public CostEstimatesInfo CostEstimatesInfo { get; set; }

        public string Alias { get; set; }

        public string UserName { get; set; }

        public string Subject { get; set; }

        public string ProductID { get; set; }
    }
}
