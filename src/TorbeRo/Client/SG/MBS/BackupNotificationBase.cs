/*
 * Holds the fields that every run notification to the management service shares; each plan-kind
 * class derives from it and adds its own counts and items. The VM backup engine creates a
 * BackupNotificationVMWare, fills these base fields in a shared step, then sets its own fields and
 * sends it. SendNotificationToEndUser also decides whether a failed send is logged as an error.
 */
using System;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Client.SG.MBS
{
    /// <summary>
    /// Common part of the run notifications sent to the management service (managed mode).
    /// </summary>
    public class BackupNotificationBase
    {
        public string ComputerName { get; set; }

        public string PlanName { get; set; }

        public string RunOn { get; set; }

        public string Duration { get; set; }

        public string BuildNumber { get; set; }

        public string UserEmail { get; set; }

        public string Serial { get; set; }

        public BackupStatuses BackupStatus { get; set; }

        public string Message { get; set; }

        public CloudStorageProvider StorageProvider { get; set; }

        public ActionCommandInfo PreBackupCommand { get; set; }

        public ActionCommandInfo PostBackupCommand { get; set; }

        public BackupObjectTypes BackupObjectType { get; set; }

        /// <summary>
        /// The global:: prefix selects the PlanTypes declared outside any namespace.
        /// </summary>
        public global::PlanTypes PlanType { get; set; }

        public Guid PlanID { get; set; }

        public Guid DestinationID { get; set; }

        public Guid ProductID { get; set; }

        public string AccountID { get; set; }

        public string OwnerID { get; set; }

        public bool SendNotificationToEndUser { get; set; }

        public DateTime FinishDateUTC { get; set; }

        public DateTime NextRunDateUTC { get; set; }

        public string PrefixName { get; set; }

        public Guid SessionID { get; set; }

        public DateTime StartDateUTC { get; set; }

        public DiskBackupInfo[] DiskInfo { get; set; }
    }
}
