using System;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Import (ship-a-device) settings of a plan and the progress the run reports about them.
    /// </summary>
    public class ImportBackupPlanInfo
    {
        public string JobID { get; set; }

        public ImportExportType ImportType { get; set; }

        public string DevicePath { get; set; }

        public string ServicePoint { get; set; }

        public bool IsAWSUsed { get; set; }

        public bool ImportBackupToDisk { get; set; }

        public ImportBackupPlanStatuses ImportBackupPlanStatus { get; set; }

        public DateTime JobCreationDate { get; set; }

        public string ImportDeviceLocationStatus { get; set; }

        public ImportJobProgressStatuses ImportJobProgressStatus { get; set; }
    }
}
