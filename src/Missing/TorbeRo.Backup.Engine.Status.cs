namespace TorbeRo.Backup.Engine.Status
{
    public enum ExecutionStatus
    {
        BackupError,
        BackupFailed,
        Backuping,
        CalcTotalObjects,
        CalculatingFileSize,
        CalculatingHash,
        Canceled,
        Cancelled,
        CheckingForChanges,
        CollectFiles,
        CommitingBackup,
        Completed,
        CompletedWarnings,
        CompletedWithErrors,
        Compress,
        Compressing,
        Copying,
        CopyingToCloud,
        CreatingVssSnapshot,
        Deleting,
        DiscoveringRestoreTarget,
        Done,
        Downloading,
        ES_StartUpload,
        Error,
        FAILED,
        Failed,
        FailedWithErrors,
        Finalizing,
        FinishedSuccessfully,
        FinishedWithErrors,
        Idle,
        Initializing,
        InstanceNameChanged,
        Interrupted,
        InterruptedBySchedule,
        None,
        Paused,
        PostAction,
        PreAction,
        Prepare,
        Preparing,
        PreparingBackup,
        PreparingConfig,
        Processing,
        Purging,
        Restoring,
        Run,
        Running,
        STARTING,
        Scanning,
        ScanningHash,
        Stopped,
        Stopping,
        Success,
        SuccessWithErrors,
        Syncing,
        Uploaded,
        Uploading,
        UploadingMetadata,
        VV_VMBackup,
        Waiting,
        WaitingForEnoughSpaceInterrupted,
        Warning,
        Working,
        backupAasStoppedBecauseOfOtherReason,
        backupIsInterrupted
    }

    public class BackupSession
    {
    }

    public class HistoryComparer
    {
    }

    public class BrowseItem
    {
    }

    public class BackupVersion
    {
    }

    public class BlockLevelUploader
    {
    }

    public class AzureRestoreClient
    {
    }

    public class AzureDiskUpload
    {
    }

    public class CacheControlMode
    {
    }

    public class Ec2Client
    {
    }

    public class Ec2DiskUpload
    {
    }

    public class GceRestoreClient
    {
    }

    public class DiskUploadTask2
    {
    }

    public class BackupFileSettings
    {
    }

    public class BackupServiceHost
    {
    }

    public interface IEsxiSessionCore
    {
    }

    public class Bax
    {
    }

    public class VssBackupSession
    {
    }

    public class Sj
    {
    }

    public class Vs
    {
    }

    public class BackupSession2
    {
    }

    public class CancellationState
    {
    }

    public class FileNotification
    {
    }

    public class ProgressInfo
    {
    }

    public class OperationStatus2
    {
    }

    public class TransferStatusArgs : System.EventArgs
    {
    }

    public class Fn<T, T2>
    {
    }

    public class ResultHelper
    {
        public class ExistsResult<T>
        {
        }
    }

    public class PlanStatus
    {
    }

    public class ClientConfigFactory
    {
    }
    public class AzureFinalizeTask
    {
    }
    public class CancelableHandle
    {
    }
    public class CancelableState
    {
    }
    public class ImportJobProgressStatuses
    {
    }
    public enum ImportStatus
    {
        Canceled,
        Completed,
        Created,
        InDownload,
        InUpload,
        ManuallyCompleted,
        Pending,
        Stopped
    }
    public class GetStatusResult
    {
    }
    public class WindowsNTFSResizeException
    {
    }
    public class GceDesktopOSNonSupportedException
    {
    }
    public class InvalidKeyException
    {
    }
    public class CryptorException
    {
    }
    public class StatusMessageEvent
    {
    }
    public class ReportUsageRequest
    {
    }
    public class MachineSidProvider
    {
    }
    public class PreparingRequiredException
    {
    }
    public class ChangeDateSetter
    {
    }
    public class FileRequest
    {
    }
    public class CopyStatus
    {
    }
    public class FileRestoreMessage
    {
    }
    public class GceCleanupJob
    {
    }
    public class rX
    {
    }
    public class rx
    {
    }
    public class SL
    {
    }
    public class rh
    {
    }
    public class uR
    {
    }
    public class BlockUploadStreamFactory
    {
    }
    public class rI
    {
    }
    public class OracleBackupEngine
    {
    }
    public class OracleBackupOptions
    {
    }
    public class OperationContext
    {
    }
    public class BackupHistoryRecorder
    {
    }
    public class RetentionPolicy2
    {
    }
    public interface IBackupVersion
    {
    }
    public class OracleDatabaseSettings
    {
    }
    public class OracleRestoreStatus
    {
    }
    public class ProgressTracker
    {
    }
    public class Bay
    {
    }
    public class BBa
    {
    }
    public class HostProvider
    {
    }
    public class VmBrowseRequest
    {
    }
    public class JoinDisksCommand
    {
    }
    public class FileInProgressStatus
    {
    }

    public class BackupFileUploader
    {
    }

    public class FileIndex
    {
    }

    public class BackupEngine
    {
    }

    public class BackupReportClient
    {
    }

    public class HistoryDatabaseUtil
    {
    }

    public class AccountContext
    {
    }

    public interface IBackupRequest
    {
    }

    public class BackupVersionBase
    {
    }

    public class BackupNotificationOracleServer
    {
    }

    public class BackupSession3
    {
    }

    public class FileRestoreTask
    {
    }

    public interface IRemoteSession
    {
    }
}
