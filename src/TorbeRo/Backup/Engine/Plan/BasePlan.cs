using System;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Common data of every plan. Plans are plain settings objects (public get/set properties and a
    /// parameterless constructor) so that they can be loaded from files in the settings folder.
    /// </summary>
    public class BasePlan : SettingsBase
    {
        public const string FullParameterSwitch = "-full";
        public const string RestartFailedSwitch = "-restartfailed";
        public const string Incremental0BackupSwitch = "-inc0";
        public const string DiffBackupSwitch = "-diff";
        public const string TLogBackupSwitch = "-tlog";
        public const string GFSJobBackupSwitch = "-gfsjob";

        public BasePlan()
        {
            ID = Guid.NewGuid();
            Actions = new Actions();
            Schedule = new PlanSchedule();
            Notification = new PlanNotification();
            WindowsEventLogNotification = new PlanNotification();
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public string ConnectionID { get; set; }

        public bool UseEncryption { get; set; }

        public string EncryptionPassword { get; set; }

        public bool SyncBeforeRun { get; set; }

        public bool SavePlanInCloud { get; set; }

        public PlanSchedule Schedule { get; set; }

        public Actions Actions { get; set; }

        public PlanNotification Notification { get; set; }

        public PlanNotification WindowsEventLogNotification { get; set; }

        public string Signature { get; set; }

        /// <summary>Plain plan files carry no signature; a settings loader that checks one sets false.</summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsSignatureValid { get; set; } = true;

        public bool HasSettingsDecryptionFailure { get; set; }

        public PlanStatus Status { get; set; }

        /// <summary>
        /// The licence check stays in force for every plan kind.
        /// </summary>
        public bool IsPlanCanBeRunnedWithoutLicense
        {
            get { return false; }
        }

        public virtual bool IsHybrid()
        {
            return false;
        }

        /// <summary>The loaded account whose ID is the plan's ConnectionID, or null.</summary>
        public BaseConnection GetActualConnection()
        {
            return EngineSettings.Instance.GetAccountByID(ConnectionID);
        }

        /// <summary>The loaded account of a backup plan's hybrid (local copy) destination, or null.</summary>
        public BaseConnection GetActualHybridConnection()
        {
            var backupPlan = this as BaseBackupPlan;
            return backupPlan == null ? null : EngineSettings.Instance.GetAccountByID(backupPlan.HybridID);
        }

        public string GetPlanIsRunningMutexPath()
        {
            return "PlanIsRunning_" + ID.ToString("N");
        }

        public DateTime GetNextRunTime()
        {
            if (Schedule == null || Schedule.NextRunTime == null)
            {
                return DateTime.MaxValue;
            }
            return Schedule.NextRunTime.Value;
        }

        public TimeSpan GetStopAfter(StartOptions options)
        {
            if (Schedule == null || Schedule.StopAfter == null)
            {
                return TimeSpan.MaxValue;
            }
            return Schedule.StopAfter.Value;
        }
    }
}
