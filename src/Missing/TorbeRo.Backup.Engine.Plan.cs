namespace TorbeRo.Backup.Engine.Plan
{
    public class BasePlan
    {
    }

    public class CloudVMBackupEC2Plan
    {
    }

    public class RestoreDiskImagePlanBase
    {
    }

    public enum OracleBackupType
    {
        DIFFERENTIAL,
        ExpdpExport,
        FULL,
        Full,
        FullOffline,
        LV0_INCREMENTAL,
        LV1,
        RMANBackup
    }

    public class PlanItem
    {
    }

    public class BaseRestorePlan
    {
    }

    public class RestoreDisk
    {
    }

    public class RestoreVirtualMachinesToCloudPlan
    {
    }

    public class RestoreDiskImagePlan
    {
    }

    public class RestoreDiskImageTestPlan
    {
    }

    public enum PlanStartMode
    {
        RUN_GFS_JOB,
        START_DIFFERENTIAL_UPLOAD_NOW,
        START_INCREMENTAL_BACKUP_0_NOW,
        START_LOG_BACKUP_NOW,
        TAKE_FAILED_BACKUP_NOW,
        TAKE_FULL_BACKUP_NOW,
        UPDATE_BY_SCHEDULE
    }

    public enum RestorePlan
    {
        Destination,
        DiskImageRestoreType,
        EncryptionPassword,
        HostName,
        HostType,
        Name,
        OnlyNewFiles,
        PointInTime,
        PointInTimeUTC,
        RenameExistingFilesBeforeOverride,
        RestoreDeletedFiles,
        RestoreFromPointInTime,
        RestoreToAzure,
        RestoreToGCE,
        RestoreToOriginalLocation,
        SkipExistingFiles,
        SkipLostRevisions,
        SnaphotId,
        UseBackupDate,
        VmName
    }

    public class CloudVMRestoreEC2Plan
    {
    }

    public class Plan
    {
    }

    public class BackupDatabasePlan
    {
    }

    public class OracleDatabaseBackupPlan
    {
    }

    public class ConsistencyCheckPlan
    {
    }

    public class PlanItems
    {
    }

    public class BaseBackupPlan
    {
    }

    public class BackupSystemImagePlan
    {
    }

    public class BackupPlan
    {
    }

    public class OracleRmanPlan
    {
    }

    public class BackupPostgreSQLPlan
    {
    }

    public enum BackupDiskImagePlan
    {
        BackupVolumeMode
    }

    public class ImportBackupPlanInfo
    {
    }

    public class BaseCloudBackupPlan
    {
    }

    public class VmFileLevelRestorePlan
    {
    }

    public class BackupExchangePlan
    {
    }

    public class DiskRestoreAdapter
    {
    }
    public class DiskUploadTask
    {
    }
    public class DiskUploadHandler
    {
    }
    public class DiskContentStream
    {
    }
    public class PlanFlag
    {
    }
    public class ImportBackupPlanStatuses
    {
    }
    public class PlanTracker
    {
    }
    public class BandwidthPlanSettings
    {
    }
    public class RestoreDatabaseFilesPlan
    {
    }
    public class BackupPlanStartedBase
    {
    }
    public class PlanFlagEventArgs : System.EventArgs
    {
    }
    public class PlanItemHybrid
    {
    }
    public class PlanUploadSession
    {
    }
    public class DefaultCacheControl
    {
    }
    public class PlanLogNotificationTemplateRequest
    {
    }

    public class RestoreDatabasePlan
    {
    }
}
