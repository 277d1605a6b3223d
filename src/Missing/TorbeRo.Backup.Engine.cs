namespace TorbeRo.Backup.Engine
{
    public class BackupStoreProvider
    {
    }

    public class ArchiveInfo
    {
    }

    public interface IBackupFileSettings
    {
    }

    public class FilePathState
    {
    }

    public class FileChecksumState
    {
    }

    public class ProcessingArgs : System.EventArgs
    {
    }

    public interface IRemoteRestoreSession
    {
    }

    public class RemoteExecParams
    {
    }

    public class FileScanner
    {
    }

    public class DiskImageDisk
    {
    }

    public class CloudVMBackupEC2SnapshotData
    {
    }

    public class CloudVMBackupEC2Data
    {
    }

    public class DiskInspector
    {
        public class DiskInspectionResult
        {
        }
    }

    public class DiskSourceEntry
    {
    }

    public class VirtualDiskSpec
    {
    }

    public class TordaFenLogger
    {
    }

    public class Ec2Connection
    {
    }

    public class Ec2ApiClient
    {
    }

    public class BandwidthChangedEventArgs : System.EventArgs
    {
    }

    public class zK
    {
    }

    public class StartOptions
    {
    }

    public class VimVmFile
    {
    }

    public class DataDeletingInfo
    {
    }

    public class PostgreSqlBackupSet
    {
    }

    public class ExecutionHistory
    {
    }

    public class BackupAction
    {
    }

    public class DatabaseHistory
    {
    }

    public class ProgressArgs : System.EventArgs
    {
    }

    public class Td
    {
    }

    public class ProgressEventArgs : System.EventArgs
    {
    }

    public class VolumeType
    {
    }

    public class OutOfSpaceWarnings
    {
    }

    public class HistoryDatabase
    {
    }

    public class rt
    {
    }

    public class SqlDatabase
    {
    }

    public class InstanceHistory
    {
    }

    public class DeleteOperation
    {
    }

    public class Ua
    {
    }

    public class DatabaseBackupResult
    {
    }

    public class SqlBackupFile
    {
    }

    public class HistoryTree
    {
    }

    public class BackupFileEntry : TorbeRo.Backup.Engine.Status.BackupVersionBase
    {
    }

    public class uj
    {
    }

    public enum SpaceLimitType
    {
        Total
    }

    public class StorageLimits
    {
    }

    public class abh
    {
    }

    public class StorageClient
    {
    }

    public class FileVersion
    {
    }

    public class CommandQueue
    {
    }

    public class QueueProgress
    {
    }

    public class HybridRequest
    {
    }

    public class OperationStateEventArgs : System.EventArgs
    {
    }

    public class ItemEventArgs : System.EventArgs
    {
    }

    public class ProcessEventArgs : System.EventArgs
    {
    }

    public class FileVersionRecord
    {
    }

    public class GFSJob
    {
    }

    public class SystemImageBackupData
    {
    }

    public class RansomwareEventArgs : System.EventArgs
    {
    }

    public class RetentionItem
    {
    }

    public class ORABackupType
    {
    }

    public class RestoreDatabase
    {
    }

    public class BackupFileInfo
    {
    }

    public class Progress2EventArgs : System.EventArgs
    {
    }

    public class BrowserItem
    {
    }

    public class VMFile
    {
    }

    public class DiskFileLocator
    {
    }

    public class SyntheticSizeEventArgs : System.EventArgs
    {
    }

    public class PostgreSQLBackupData
    {
    }

    public class HostConnection
    {
    }

    public class BaseVMBackupData
    {
    }

    public class RestoreToVMwareArgs : System.EventArgs
    {
    }

    public class DiskBackupItem
    {
    }

    public class VmwareRestoreTask
    {
    }

    public class DiskImageBackupData
    {
    }

    public class EsxiVirtualMachine
    {
    }

    public class VirtualDisk2
    {
    }

    public class DeleteProgressEventArgs : System.EventArgs
    {
    }

    public class DiskRestorer
    {
    }

    public class BackupVirtualMachinesPlan
    {
    }

    public class GfsArchiveStore
    {
    }

    public class RestoredVirtualMachine
    {
    }

    public class EsxiSession
    {
    }

    public class EsxiDatastore
    {
    }

    public interface IBlockLevelSource
    {
    }

    public class VolumeInfoCommunication
    {
    }

    public class EsxiClient
    {
    }

    public class RestoreVirtualMachinesESXiPlan
    {
    }

    public class ExchangeFile
    {
    }

    public class ExchangeBackupData
    {
    }

    public class VssEngineEventArgs : System.EventArgs
    {
    }

    public interface IFullSchedule
    {
    }
    public class RetentionTask
    {
    }
    public class ContainerDoesNotExistException
    {
    }
    public class InvalidBucketNameException
    {
    }
    public class NotAllChunksUploadedException
    {
    }
    public class ResultWriter
    {
    }
    public class ADBridgeLessHelper
    {
    }
    public class ADLessResponse
    {
    }
    public class CheckLicenseResponse
    {
    }
    public class UpdateAccountResult
    {
    }
    public class ProductLicense
    {
    }
    public class DedupSettings
    {
    }
    public class S3Settings
    {
    }
    public class RunMetadataView
    {
    }
    public class AccountNotDefinedException
    {
    }
    public class rl
    {
    }
    public class CloudFileProcessor
    {
    }
    public class RetrievalRateLimitExceededException
    {
    }
    public class BackupMetafileDownload
    {
    }
    public class ProcessEventHandler
    {
    }
    public class HybridDeleteFileSettings
    {
    }
    public class ListingResult
    {
    }
    public class ListingFilter
    {
    }
    public class ListingOptions
    {
    }
    public class ListingEntry
    {
    }
    public class VersionPathInfo
    {
    }
    public class Volume
    {
    }
    public class ImageDiskContainer
    {
    }
    public class Image
    {
    }
    public class CloudPath
    {
    }
    public class CloudItem
    {
    }
    public class Ebs
    {
    }
    public class CommandArgs : System.EventArgs
    {
    }
    public class SnowballCopyCommand
    {
    }
    public class QueuedCommand
    {
    }
    public class MetafileWriterStream
    {
    }
    public class VolumeAttachment
    {
    }
    public class FileUploadItem
    {
    }
    public class PC
    {
    }
    public class DiskBackupInfo
    {
    }
    public class StorageServer
    {
    }
    public class HybridCopyUploader
    {
    }
    public class HybridUploader
    {
    }
    public class CommonBackupNotification
    {
    }
    public class Actions
    {
    }
    public class BackupActionPre
    {
    }
    public class RemoteRestoreContext
    {
    }
    public interface IRemoteRestoreExecutor
    {
    }
    public class ConsistencyIssue
    {
    }
    public class SignatureDoesNotMatchException
    {
    }
    public class BlockLevelVersionItem
    {
    }
    public class PhysycalDiscInfo
    {
    }
    public class HybridFileIndex
    {
    }
    public class HybridBackupEngine
    {
    }
    public class FileRestoreJob
    {
    }
    public class BlockLevelRestoreOperation
    {
    }
    public class EncryptionKeyProvider
    {
    }
    public class BcZ
    {
    }
    public class AccessMode
    {
    }
    public class ne
    {
    }
    public class DiskImageException
    {
    }
    public class VolumeCopyItem
    {
    }
    public class HistoryItem
    {
    }
    public class MultiDeleteItem
    {
    }
    public interface IDiskImageSource
    {
    }
    public class DiskImageWriter
    {
    }
    public class BuilderDiskImage
    {
    }
    public class ArchiveFileIndex
    {
    }
    public class VolumeInfoBackupOptions
    {
    }
    public class FileExcludeRule
    {
    }
    public class PhysicalDiskImage
    {
    }
    public class EC2InstanceHandler
    {
    }
    public class RequestAbortedException
    {
    }
    public class Database
    {
    }
    public class StorageGroup
    {
    }
    public class BlockLevelStream
    {
    }
    public class VersionSource
    {
    }
    public class RetentionUploadTask
    {
    }
    public class ScanForExchange
    {
    }
    public class DiskImageFile
    {
    }
    public class TransactionLogsScope
    {
    }
    public class ExchangeComponentInfo
    {
    }
    public class DatabaseComponentInfo
    {
    }
    public class StorageGroupComponentInfo
    {
    }
    public interface IFileRequest
    {
    }
    public class EsxiVmDiskRef
    {
    }
    public class EsxiConnection
    {
    }
    public class BlockLevelDownload
    {
    }
    public class FileBackupStream
    {
    }
    public class AdtbBackupStreamFormat
    {
    }
    public class TocBunch
    {
    }
    public class ChecksumStateEntry
    {
    }
    public class TimestampState
    {
    }
    public class PathMapping
    {
    }
    public interface IFileUploadItem
    {
    }
    public class PgBackupMarker
    {
    }
    public class MBSPurger
    {
    }
    public class LinkInfo
    {
    }
    public class HyperVNotEnabledException
    {
    }
    public class HyperVFeatureNotEnabled
    {
    }
    public class PartitionProbe
    {
    }
    public class PostgreSQLFile
    {
    }
    public class HistoryEntry
    {
    }
    public class MissedBackupException
    {
    }
    public class SqlReBackupException
    {
    }
    public class InvalidDatabaseStateException
    {
    }
    public class InvalidRecoveryModelException
    {
    }
    public class SqlNotEnoughSpaceInTempException
    {
    }
    public class PathSelection
    {
    }
    public enum HostType
    {
        ESXi,
        Esxi,
        HyperV
    }
    public class VimSnapshotDescription
    {
    }
    public interface IVmFile
    {
    }
    public class VmFolder
    {
    }
    public class CompressionAlgorithm
    {
    }
    public class EncryptionSettings
    {
    }
    public class Downloader
    {
    }
    public class MultiDownloader
    {
    }
    public class ZipStorer
    {
    }
    public class SqlUploadManager
    {
    }
    public class HistoryStore
    {
    }
    public class SystemImageFile
    {
    }
    public class DismissRule
    {
    }
    public class RetentionChecker
    {
    }
    public class VmHostInfo
    {
    }
    public class VmInfo
    {
    }
    public class NetworkCredentialsSettings
    {
    }
    public class CloudPathRequest
    {
    }
    public class RetentionListBuilder
    {
    }
    public class SnapshotHandle
    {
    }
    public class ESXiAccessorBase
    {
    }
    public class VmDataStream
    {
    }
    public class StreamWrapper
    {
    }
    public class VmBackupException
    {
    }
    public class VMWareVMBackupInfo
    {
    }
    public class BackupNotificationVMWare
    {
    }
    public class VirtualMachineDisks
    {
    }
    public enum VMBackupTypes
    {
        All,
        OnlyRunning,
        SelectedOnly,
        VMBackupSpecified
    }
    public enum OperationTypes
    {
        All,
        ApplyVM,
        Backup,
        BackupPostAction,
        BackupPreAction,
        ConsistencyCheck,
        DedupStatistics,
        Delete,
        Download,
        RansomwareFileFound,
        Restore,
        Restored,
        Upload,
        VMwarePlanning
    }
    public class EsxiVmEnumerator
    {
    }
    public class ResolvedPlanEntry
    {
    }
    public class ResolvedEntry
    {
    }

    public class VolumeInfo
    {
    }

    public class BackupNotificationSQLServer
    {
    }

    public class BackupNotificationSystemImage
    {
    }

    public class ConnectionSettings
    {
    }

    public class DiskImageFatalException
    {
    }
}
