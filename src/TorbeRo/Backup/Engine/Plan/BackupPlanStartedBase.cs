/*
 * A data carrier that describes a plan run that has started: plan identity, account and storage
 * location, machine and build details, a session id, and the start and next-run times. It holds no
 * logic; every member is an auto-property that the sender fills in.
 */
using System;
using TorbeRo.Client.SG.MBS;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Plan-started notice sent to the management service.
    /// </summary>
    public class BackupPlanStartedBase
    {
        public Guid PlanID { get; set; }

        public string PlanName { get; set; }

        public string AccountID { get; set; }

        public string BucketName { get; set; }

        public string PrefixName { get; set; }

        public string BuildNumber { get; set; }

        public string ComputerName { get; set; }

        public string HID { get; set; }

        public string OwnerID { get; set; }

        public Guid ProductID { get; set; }

        public Guid SessionID { get; set; }

        /// <summary>
        /// The name says UTC, but nothing here converts it, so the caller must supply a UTC value;
        /// the same holds for NextRunDateUTC.
        /// </summary>
        public DateTime StartDateUTC { get; set; }

        public DateTime NextRunDateUTC { get; set; }

        public CloudStorageProvider StorageProvider { get; set; }

        public string UserEmail { get; set; }

        public bool IsRealTime { get; set; }
    }
}
