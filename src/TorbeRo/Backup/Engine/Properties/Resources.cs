namespace TorbeRo.Backup.Engine.Properties
{
    /// <summary>
    /// Engine texts, read from Resources.resx.
    /// </summary>
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("TorbeRo.Backup.Engine.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        public static string ConsistencyCheck_HistoryRecordFileName
        {
            get { return Get("ConsistencyCheck_HistoryRecordFileName"); }
        }

        public static string ErrorMessages_CostThreshold
        {
            get { return Get("ErrorMessages_CostThreshold"); }
        }

        public static string MBSUrl
        {
            get { return Get("MBSUrl"); }
        }

        public static string TOCFormat
        {
            get { return Get("TOCFormat"); }
        }

        public static string backup_detailed_report
        {
            get { return Get("backup_detailed_report"); }
        }

        public static string error64BitOSRequired
        {
            get { return Get("error64BitOSRequired"); }
        }

        public static string errorAnotherSystemImageBackupPlanIsRunning
        {
            get { return Get("errorAnotherSystemImageBackupPlanIsRunning"); }
        }

        public static string errorBackupImageStopped
        {
            get { return Get("errorBackupImageStopped"); }
        }

        public static string errorCloud2LocalPlanEngine_SourceConnectionDoesNotExist
        {
            get { return Get("errorCloud2LocalPlanEngine_SourceConnectionDoesNotExist"); }
        }

        public static string errorMissedDatabaseBackup
        {
            get { return Get("errorMissedDatabaseBackup"); }
        }

        public static string errorOccurred
        {
            get { return Get("errorOccurred"); }
        }

        public static string error_Extra_file_was_found_in_backup_storage_
        {
            get { return Get("error_Extra_file_was_found_in_backup_storage_"); }
        }

        public static string error_InconsistencyFound__Details_Date
        {
            get { return Get("error_InconsistencyFound__Details_Date"); }
        }

        public static string error_InconsistencyFound__Details_Size
        {
            get { return Get("error_InconsistencyFound__Details_Size"); }
        }

        public static string error_Missing_file_in_backup_storage
        {
            get { return Get("error_Missing_file_in_backup_storage"); }
        }

        public static string planStatusDescription_InterruptedByStopAfter
        {
            get { return Get("planStatusDescription_InterruptedByStopAfter"); }
        }

        public static string strBackupDatabase
        {
            get { return Get("strBackupDatabase"); }
        }

        public static string strBackupModificationDateNewerThanLast
        {
            get { return Get("strBackupModificationDateNewerThanLast"); }
        }

        public static string strCannotDisposeReader
        {
            get { return Get("strCannotDisposeReader"); }
        }

        public static string strCantDecryptPlanPassword
        {
            get { return Get("strCantDecryptPlanPassword"); }
        }

        public static string strCleanTOC
        {
            get { return Get("strCleanTOC"); }
        }

        public static string strCloudStorage
        {
            get { return Get("strCloudStorage"); }
        }

        public static string strConnectingTo
        {
            get { return Get("strConnectingTo"); }
        }

        public static string strCouldntClearDedupFormat
        {
            get { return Get("strCouldntClearDedupFormat"); }
        }

        public static string strCreatingSnapshotVM
        {
            get { return Get("strCreatingSnapshotVM"); }
        }

        public static string strDedupDatabaseFormat
        {
            get { return Get("strDedupDatabaseFormat"); }
        }

        public static string strDedupDatabasePathFormat
        {
            get { return Get("strDedupDatabasePathFormat"); }
        }

        public static string strDedupLoadFailedFormat
        {
            get { return Get("strDedupLoadFailedFormat"); }
        }

        public static string strDedupeAndEncryptionSettingsChanged
        {
            get { return Get("strDedupeAndEncryptionSettingsChanged"); }
        }

        public static string strDedupeDatabaseMissingFormat
        {
            get { return Get("strDedupeDatabaseMissingFormat"); }
        }

        public static string strDeletingSnapshot
        {
            get { return Get("strDeletingSnapshot"); }
        }

        public static string strErrorDatabaseNotFound
        {
            get { return Get("strErrorDatabaseNotFound"); }
        }

        public static string strErrorFileDoesNotExistOnStorage
        {
            get { return Get("strErrorFileDoesNotExistOnStorage"); }
        }

        public static string strErrorFilesNotFoundForRestore
        {
            get { return Get("strErrorFilesNotFoundForRestore"); }
        }

        public static string strErrorNotEnoughSpaceInTemp
        {
            get { return Get("strErrorNotEnoughSpaceInTemp"); }
        }

        public static string strErrorOneOrMoreDatabaseNotFound
        {
            get { return Get("strErrorOneOrMoreDatabaseNotFound"); }
        }

        public static string strErrorOneOrMoreVMwareNotFound
        {
            get { return Get("strErrorOneOrMoreVMwareNotFound"); }
        }

        public static string strErrorVMwareNotFound
        {
            get { return Get("strErrorVMwareNotFound"); }
        }

        public static string strGlacierStorage
        {
            get { return Get("strGlacierStorage"); }
        }

        public static string strHistoryMessage_RansomwareFound
        {
            get { return Get("strHistoryMessage_RansomwareFound"); }
        }

        public static string strInstantBackupStartsInMinutes
        {
            get { return Get("strInstantBackupStartsInMinutes"); }
        }

        public static string strInstantBackupStartsInSec
        {
            get { return Get("strInstantBackupStartsInSec"); }
        }

        public static string strInvalidDecryptionPassword
        {
            get { return Get("strInvalidDecryptionPassword"); }
        }

        public static string strLoadTOC
        {
            get { return Get("strLoadTOC"); }
        }

        public static string strLocalStorage
        {
            get { return Get("strLocalStorage"); }
        }

        public static string strMessageFileSizeLimitExceeded
        {
            get { return Get("strMessageFileSizeLimitExceeded"); }
        }

        public static string strMessageFreewareSizeLimit
        {
            get { return Get("strMessageFreewareSizeLimit"); }
        }

        public static string strMessageProductFileSizeLimitExceeded
        {
            get { return Get("strMessageProductFileSizeLimitExceeded"); }
        }

        public static string strNextRestoreStatusCheck
        {
            get { return Get("strNextRestoreStatusCheck"); }
        }

        public static string strNotEnoughFreeSpace
        {
            get { return Get("strNotEnoughFreeSpace"); }
        }

        public static string strNotificationToHostingProviderFailed
        {
            get { return Get("strNotificationToHostingProviderFailed"); }
        }

        public static string strOK
        {
            get { return Get("strOK"); }
        }

        public static string strObtainingScheduledTasks
        {
            get { return Get("strObtainingScheduledTasks"); }
        }

        public static string strPathAndCheckSumStateMissed
        {
            get { return Get("strPathAndCheckSumStateMissed"); }
        }

        public static string strPlanFileSignatureInvalid
        {
            get { return Get("strPlanFileSignatureInvalid"); }
        }

        public static string strPreparingTheSourceImageForRestore
        {
            get { return Get("strPreparingTheSourceImageForRestore"); }
        }

        public static string strQuotaLimitExceeded
        {
            get { return Get("strQuotaLimitExceeded"); }
        }

        public static string strRestoreError
        {
            get { return Get("strRestoreError"); }
        }

        public static string strRestoreQuotaLimitExceeded
        {
            get { return Get("strRestoreQuotaLimitExceeded"); }
        }

        public static string strRestoreToBootVolumeIsNotAllowed
        {
            get { return Get("strRestoreToBootVolumeIsNotAllowed"); }
        }

        public static string strRestoringDatabase
        {
            get { return Get("strRestoringDatabase"); }
        }

        public static string strRetentionDeletion
        {
            get { return Get("strRetentionDeletion"); }
        }

        public static string strSettingsFileSignatureInvalid
        {
            get { return Get("strSettingsFileSignatureInvalid"); }
        }

        public static string strSkipFolderFormat
        {
            get { return Get("strSkipFolderFormat"); }
        }

        public static string strSnowballRenamingFiles
        {
            get { return Get("strSnowballRenamingFiles"); }
        }

        public static string strStatusFailed
        {
            get { return Get("strStatusFailed"); }
        }

        public static string strWarningSomeFilesAreEncryptedOnStorage
        {
            get { return Get("strWarningSomeFilesAreEncryptedOnStorage"); }
        }

        public static string strWarningSomeFilesAreInGlacier
        {
            get { return Get("strWarningSomeFilesAreInGlacier"); }
        }

        public static string str_ConsistencyCheckPlanNotFoundFiles
        {
            get { return Get("str_ConsistencyCheckPlanNotFoundFiles"); }
        }
    }
}
