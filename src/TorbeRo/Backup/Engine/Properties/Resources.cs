/*
 * Exposes the engine's localized strings as static properties. Each one is read by name through a
 * single, lazily created ResourceManager over the assembly's embedded Resources table, in the
 * culture held by Culture. No string is cached: every property access does a fresh lookup, so a
 * change to Culture affects all later reads.
 */
namespace TorbeRo.Backup.Engine.Properties
{
    /// <summary>
    /// Engine texts, read from Resources.resx.
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Created on the first access to ResourceManager and reused after that.
        /// </summary>
        private static System.Resources.ResourceManager resourceMan;

        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource's full name, which is the
                    // namespace plus Resources. If it does not, lookups throw
                    // MissingManifestResourceException.
                    resourceMan = new System.Resources.ResourceManager("TorbeRo.Backup.Engine.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Static, so one setting applies to every caller and thread. When it is null,
        /// ResourceManager uses the current thread's UI culture.
        /// </summary>
        public static System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            // Searches Culture, then its parent cultures, down to the neutral resources. A name
            // missing from all of them returns null rather than throwing.
            return ResourceManager.GetString(name, Culture);
        }

        /// <summary>
        /// Each property passes a key identical to its own name. A renamed property must keep the
        /// old key string, and a key absent from the resource table makes its property return null.
        /// </summary>
        public static string ConsistencyCheck_HistoryRecordFileName => Get("ConsistencyCheck_HistoryRecordFileName");
        public static string ErrorMessages_CostThreshold => Get("ErrorMessages_CostThreshold");
        public static string MBSUrl => Get("MBSUrl");
        public static string TOCFormat => Get("TOCFormat");
        public static string backup_detailed_report => Get("backup_detailed_report");
        public static string error64BitOSRequired => Get("error64BitOSRequired");
        public static string errorAnotherSystemImageBackupPlanIsRunning => Get("errorAnotherSystemImageBackupPlanIsRunning");
        public static string errorBackupImageStopped => Get("errorBackupImageStopped");
        public static string errorCloud2LocalPlanEngine_SourceConnectionDoesNotExist => Get("errorCloud2LocalPlanEngine_SourceConnectionDoesNotExist");
        public static string errorMissedDatabaseBackup => Get("errorMissedDatabaseBackup");
        public static string errorOccurred => Get("errorOccurred");
        public static string error_Extra_file_was_found_in_backup_storage_ => Get("error_Extra_file_was_found_in_backup_storage_");
        public static string error_InconsistencyFound__Details_Date => Get("error_InconsistencyFound__Details_Date");
        public static string error_InconsistencyFound__Details_Size => Get("error_InconsistencyFound__Details_Size");
        public static string error_Missing_file_in_backup_storage => Get("error_Missing_file_in_backup_storage");
        public static string planStatusDescription_InterruptedByStopAfter => Get("planStatusDescription_InterruptedByStopAfter");
        public static string strBackupDatabase => Get("strBackupDatabase");
        public static string strBackupModificationDateNewerThanLast => Get("strBackupModificationDateNewerThanLast");
        public static string strCannotDisposeReader => Get("strCannotDisposeReader");
        public static string strCantDecryptPlanPassword => Get("strCantDecryptPlanPassword");
        public static string strCleanTOC => Get("strCleanTOC");
        public static string strCloudStorage => Get("strCloudStorage");
        public static string strConnectingTo => Get("strConnectingTo");
        public static string strCouldntClearDedupFormat => Get("strCouldntClearDedupFormat");
        public static string strCreatingSnapshotVM => Get("strCreatingSnapshotVM");
        public static string strDedupDatabaseFormat => Get("strDedupDatabaseFormat");
        public static string strDedupDatabasePathFormat => Get("strDedupDatabasePathFormat");
        public static string strDedupLoadFailedFormat => Get("strDedupLoadFailedFormat");
        public static string strDedupeAndEncryptionSettingsChanged => Get("strDedupeAndEncryptionSettingsChanged");
        public static string strDedupeDatabaseMissingFormat => Get("strDedupeDatabaseMissingFormat");
        public static string strDeletingSnapshot => Get("strDeletingSnapshot");
        public static string strErrorDatabaseNotFound => Get("strErrorDatabaseNotFound");
        public static string strErrorFileDoesNotExistOnStorage => Get("strErrorFileDoesNotExistOnStorage");
        public static string strErrorFilesNotFoundForRestore => Get("strErrorFilesNotFoundForRestore");
        public static string strErrorNotEnoughSpaceInTemp => Get("strErrorNotEnoughSpaceInTemp");
        public static string strErrorOneOrMoreDatabaseNotFound => Get("strErrorOneOrMoreDatabaseNotFound");
        public static string strErrorOneOrMoreVMwareNotFound => Get("strErrorOneOrMoreVMwareNotFound");
        public static string strErrorVMwareNotFound => Get("strErrorVMwareNotFound");
        public static string strGlacierStorage => Get("strGlacierStorage");
        public static string strHistoryMessage_RansomwareFound => Get("strHistoryMessage_RansomwareFound");
        public static string strInstantBackupStartsInMinutes => Get("strInstantBackupStartsInMinutes");
        public static string strInstantBackupStartsInSec => Get("strInstantBackupStartsInSec");
        public static string strInvalidDecryptionPassword => Get("strInvalidDecryptionPassword");
        public static string strLoadTOC => Get("strLoadTOC");
        public static string strLocalStorage => Get("strLocalStorage");
        public static string strMessageFileSizeLimitExceeded => Get("strMessageFileSizeLimitExceeded");
        public static string strMessageFreewareSizeLimit => Get("strMessageFreewareSizeLimit");
        public static string strMessageProductFileSizeLimitExceeded => Get("strMessageProductFileSizeLimitExceeded");
        public static string strNextRestoreStatusCheck => Get("strNextRestoreStatusCheck");
        public static string strNotEnoughFreeSpace => Get("strNotEnoughFreeSpace");
        public static string strNotificationToHostingProviderFailed => Get("strNotificationToHostingProviderFailed");
        public static string strOK => Get("strOK");
        public static string strObtainingScheduledTasks => Get("strObtainingScheduledTasks");
        public static string strPathAndCheckSumStateMissed => Get("strPathAndCheckSumStateMissed");
        public static string strPlanFileSignatureInvalid => Get("strPlanFileSignatureInvalid");
        public static string strPreparingTheSourceImageForRestore => Get("strPreparingTheSourceImageForRestore");
        public static string strQuotaLimitExceeded => Get("strQuotaLimitExceeded");
        public static string strRestoreError => Get("strRestoreError");
        public static string strRestoreQuotaLimitExceeded => Get("strRestoreQuotaLimitExceeded");
        public static string strRestoreToBootVolumeIsNotAllowed => Get("strRestoreToBootVolumeIsNotAllowed");
        public static string strRestoringDatabase => Get("strRestoringDatabase");
        public static string strRetentionDeletion => Get("strRetentionDeletion");
        public static string strSettingsFileSignatureInvalid => Get("strSettingsFileSignatureInvalid");
        public static string strSkipFolderFormat => Get("strSkipFolderFormat");
        public static string strSnowballRenamingFiles => Get("strSnowballRenamingFiles");
        public static string strStatusFailed => Get("strStatusFailed");
        public static string strWarningSomeFilesAreEncryptedOnStorage => Get("strWarningSomeFilesAreEncryptedOnStorage");
        public static string strWarningSomeFilesAreInGlacier => Get("strWarningSomeFilesAreInGlacier");
        public static string str_ConsistencyCheckPlanNotFoundFiles => Get("str_ConsistencyCheckPlanNotFoundFiles");
    }
}
