namespace LocalizedStrings
{
    /// <summary>
    /// Message texts, read from Messages.resx.
    /// </summary>
    public static class Messages
    {
        private static System.Resources.ResourceManager resourceMan;

        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("LocalizedStrings.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        public static string AccountName()
        {
            return Get("AccountName");
        }

        public static string AccountNotSupportVmBackups
        {
            get { return Get("AccountNotSupportVmBackups"); }
        }

        public static string ActionCommandResultFaled()
        {
            return Get("ActionCommandResultFaled");
        }

        public static string ActionCommandResultSuccess()
        {
            return Get("ActionCommandResultSuccess");
        }

        public static string ActionFailed()
        {
            return Get("ActionFailed");
        }

        public static string ActionSucceeded()
        {
            return Get("ActionSucceeded");
        }

        public static string ActionSuccess()
        {
            return Get("ActionSuccess");
        }

        public static string ActiveStatus()
        {
            return Get("ActiveStatus");
        }

        public static string AddingPhysicalDiskStreamToExecutionQueue()
        {
            return Get("AddingPhysicalDiskStreamToExecutionQueue");
        }

        public static string AddingVirtualMachineInfo()
        {
            return Get("AddingVirtualMachineInfo");
        }

        public static string AddingVm()
        {
            return Get("AddingVm");
        }

        public static string AggregateError()
        {
            return Get("AggregateError");
        }

        public static string AllVmsRestored
        {
            get { return Get("AllVmsRestored"); }
        }

        public static string AmountOfUploadedData()
        {
            return Get("AmountOfUploadedData");
        }

        public static string AnalyzingDisk()
        {
            return Get("AnalyzingDisk");
        }

        public static string AnalyzingVm()
        {
            return Get("AnalyzingVm");
        }

        public static string ApplyProcessingVm
        {
            get { return Get("ApplyProcessingVm"); }
        }

        public static string ApplyingXslTransformation()
        {
            return Get("ApplyingXslTransformation");
        }

        public static string ArchiveFolder()
        {
            return Get("ArchiveFolder");
        }

        public static string AttachingVolumeFormat()
        {
            return Get("AttachingVolumeFormat");
        }

        public static string AttachmentFolder()
        {
            return Get("AttachmentFolder");
        }

        public static string AuthenticationTypeFormat()
        {
            return Get("AuthenticationTypeFormat");
        }

        public static string AvailableStatus()
        {
            return Get("AvailableStatus");
        }

        public static string AzureInstanceNameSuffix()
        {
            return Get("AzureInstanceNameSuffix");
        }

        public static string BU()
        {
            return Get("BU");
        }

        public static string BackedUpDatabasesCaption()
        {
            return Get("BackedUpDatabasesCaption");
        }

        public static string BackupCompression()
        {
            return Get("BackupCompression");
        }

        public static string BackupDatabaseErrorFormat()
        {
            return Get("BackupDatabaseErrorFormat");
        }

        public static string BackupDatabasePrefix()
        {
            return Get("BackupDatabasePrefix");
        }

        public static string BackupDatafilesList()
        {
            return Get("BackupDatafilesList");
        }

        public static string BackupFailed()
        {
            return Get("BackupFailed");
        }

        public static string BackupFileNotFoundLog()
        {
            return Get("BackupFileNotFoundLog");
        }

        public static string BackupFinished()
        {
            return Get("BackupFinished");
        }

        public static string BackupInterrupted()
        {
            return Get("BackupInterrupted");
        }

        public static string BackupNotReported()
        {
            return Get("BackupNotReported");
        }

        public static string BackupNotificationFailed()
        {
            return Get("BackupNotificationFailed");
        }

        public static string BackupOperatorInformation()
        {
            return Get("BackupOperatorInformation");
        }

        public static string BackupPathCaption()
        {
            return Get("BackupPathCaption");
        }

        public static string BackupPathLabel()
        {
            return Get("BackupPathLabel");
        }

        public static string BackupRestoredThroughPrefix()
        {
            return Get("BackupRestoredThroughPrefix");
        }

        public static string BackupResultFormat()
        {
            return Get("BackupResultFormat");
        }

        public static string BackupRunNotFound()
        {
            return Get("BackupRunNotFound");
        }

        public static string BackupRunNotFoundInfo()
        {
            return Get("BackupRunNotFoundInfo");
        }

        public static string BackupServiceStopping()
        {
            return Get("BackupServiceStopping");
        }

        public static string BackupSkippedFormat()
        {
            return Get("BackupSkippedFormat");
        }

        public static string BackupTaskBackupIsEnded()
        {
            return Get("BackupTaskBackupIsEnded");
        }

        public static string BackupTaskBackupVerificationComplete()
        {
            return Get("BackupTaskBackupVerificationComplete");
        }

        public static string BackupTaskBackupVerificationStarting()
        {
            return Get("BackupTaskBackupVerificationStarting");
        }

        public static string BackupTaskConfigBackuping()
        {
            return Get("BackupTaskConfigBackuping");
        }

        public static string BackupTaskConfigFileBackup()
        {
            return Get("BackupTaskConfigFileBackup");
        }

        public static string BackupTaskConfigReadyToCopy()
        {
            return Get("BackupTaskConfigReadyToCopy");
        }

        public static string BackupTaskCreation()
        {
            return Get("BackupTaskCreation");
        }

        public static string BackupTaskDiskOptionsNotFoundError()
        {
            return Get("BackupTaskDiskOptionsNotFoundError");
        }

        public static string BackupTaskLoadUserSettings()
        {
            return Get("BackupTaskLoadUserSettings");
        }

        public static string BackupTaskMatchingDisk()
        {
            return Get("BackupTaskMatchingDisk");
        }

        public static string BackupTaskMbrReaderCreated()
        {
            return Get("BackupTaskMbrReaderCreated");
        }

        public static string BackupTaskNoBackupForDisk()
        {
            return Get("BackupTaskNoBackupForDisk");
        }

        public static string BackupTaskNoBackupForSectorsBitmap()
        {
            return Get("BackupTaskNoBackupForSectorsBitmap");
        }

        public static string BackupTaskNoBackupForVolume()
        {
            return Get("BackupTaskNoBackupForVolume");
        }

        public static string BackupTaskNoVersionsFound()
        {
            return Get("BackupTaskNoVersionsFound");
        }

        public static string BackupTaskPhysycalDiscBackuping()
        {
            return Get("BackupTaskPhysycalDiscBackuping");
        }

        public static string BackupTaskPhysycalDiscCount()
        {
            return Get("BackupTaskPhysycalDiscCount");
        }

        public static string BackupTaskPhysycalDiscUpdate()
        {
            return Get("BackupTaskPhysycalDiscUpdate");
        }

        public static string BackupTaskPreparationStarted()
        {
            return Get("BackupTaskPreparationStarted");
        }

        public static string BackupTaskPrepareAllHasBeenChosen()
        {
            return Get("BackupTaskPrepareAllHasBeenChosen");
        }

        public static string BackupTaskPrepareSystemHasBeenChosen()
        {
            return Get("BackupTaskPrepareSystemHasBeenChosen");
        }

        public static string BackupTaskVolumeBackuping()
        {
            return Get("BackupTaskVolumeBackuping");
        }

        public static string BackupTaskVolumeNotFoundForDisk()
        {
            return Get("BackupTaskVolumeNotFoundForDisk");
        }

        public static string BackupType()
        {
            return Get("BackupType");
        }

        public static string BackupTypeFormat()
        {
            return Get("BackupTypeFormat");
        }

        public static string BackupVmFailedFormat()
        {
            return Get("BackupVmFailedFormat");
        }

        public static string BlockFilesOpenedLog()
        {
            return Get("BlockFilesOpenedLog");
        }

        public static string BlockLevelManifestPath()
        {
            return Get("BlockLevelManifestPath");
        }

        public static string Bn()
        {
            return Get("Bn");
        }

        public static string BootTime()
        {
            return Get("BootTime");
        }

        public static string Bu()
        {
            return Get("Bu");
        }

        public static string BucketCaption()
        {
            return Get("BucketCaption");
        }

        public static string BucketLabel()
        {
            return Get("BucketLabel");
        }

        public static string BytesFreedLabel()
        {
            return Get("BytesFreedLabel");
        }

        public static string BytesTransferredLabel()
        {
            return Get("BytesTransferredLabel");
        }

        public static string C()
        {
            return Get("C");
        }

        public static string Canceled()
        {
            return Get("Canceled");
        }

        public static string CannotGetBackupResult()
        {
            return Get("CannotGetBackupResult");
        }

        public static string CantCreateErrorTable()
        {
            return Get("CantCreateErrorTable");
        }

        public static string CbtEnabledLog()
        {
            return Get("CbtEnabledLog");
        }

        public static string CbtSnapshotsPresentError()
        {
            return Get("CbtSnapshotsPresentError");
        }

        public static string CbtSupportedLog()
        {
            return Get("CbtSupportedLog");
        }

        public static string ChangedAreasCountLog()
        {
            return Get("ChangedAreasCountLog");
        }

        public static string CheckProcessCompleted()
        {
            return Get("CheckProcessCompleted");
        }

        public static string CleanupStartedLog()
        {
            return Get("CleanupStartedLog");
        }

        public static string CloseBlockFileFailedLog()
        {
            return Get("CloseBlockFileFailedLog");
        }

        public static string CloudFileCheckAfreshError
        {
            get { return Get("CloudFileCheckAfreshError"); }
        }

        public static string CloudFilesToCheckAfresh
        {
            get { return Get("CloudFilesToCheckAfresh"); }
        }

        public static string CollectingFilesToDelete()
        {
            return Get("CollectingFilesToDelete");
        }

        public static string CollectingSettingsVersions()
        {
            return Get("CollectingSettingsVersions");
        }

        public static string CompletedFileEnumeration()
        {
            return Get("CompletedFileEnumeration");
        }

        public static string CompletedStatus()
        {
            return Get("CompletedStatus");
        }

        public static string CompletedWithErrors()
        {
            return Get("CompletedWithErrors");
        }

        public static string CompletedWithReason()
        {
            return Get("CompletedWithReason");
        }

        public static string ConfigFileRegistrationFailed()
        {
            return Get("ConfigFileRegistrationFailed");
        }

        public static string ConfigReadFromDatabaseFailed()
        {
            return Get("ConfigReadFromDatabaseFailed");
        }

        public static string ConfigReadFromStorageFailed()
        {
            return Get("ConfigReadFromStorageFailed");
        }

        public static string ConfigurationFilePathFormat()
        {
            return Get("ConfigurationFilePathFormat");
        }

        public static string ConnectingSnowballDevice()
        {
            return Get("ConnectingSnowballDevice");
        }

        public static string ConnectionNameCaption()
        {
            return Get("ConnectionNameCaption");
        }

        public static string ConnectionNotFound()
        {
            return Get("ConnectionNotFound");
        }

        public static string ConnectionTypeFormat()
        {
            return Get("ConnectionTypeFormat");
        }

        public static string ContentFolderName()
        {
            return Get("ContentFolderName");
        }

        public static string CopiedFilesCaption()
        {
            return Get("CopiedFilesCaption");
        }

        public static string CopiedSizeCaption()
        {
            return Get("CopiedSizeCaption");
        }

        public static string CopyBackupNameFormat()
        {
            return Get("CopyBackupNameFormat");
        }

        public static string CreatingImageFormat()
        {
            return Get("CreatingImageFormat");
        }

        public static string CreatingMachine()
        {
            return Get("CreatingMachine");
        }

        public static string CreatingOutputDirectory()
        {
            return Get("CreatingOutputDirectory");
        }

        public static string CreatingVolumeFormat()
        {
            return Get("CreatingVolumeFormat");
        }

        public static string CreationOfSetForDelete()
        {
            return Get("CreationOfSetForDelete");
        }

        public static string CreationOfSetForUpdate()
        {
            return Get("CreationOfSetForUpdate");
        }

        public static string Cy()
        {
            return Get("Cy");
        }

        public static string Cz()
        {
            return Get("Cz");
        }

        public static string D()
        {
            return Get("D");
        }

        public static string DH()
        {
            return Get("DH");
        }

        public static string Da()
        {
            return Get("Da");
        }

        public static string DataBackedUp()
        {
            return Get("DataBackedUp");
        }

        public static string DataFileNotFound()
        {
            return Get("DataFileNotFound");
        }

        public static string DataFolder()
        {
            return Get("DataFolder");
        }

        public static string DataToBackup()
        {
            return Get("DataToBackup");
        }

        public static string DataToBackupDifferential()
        {
            return Get("DataToBackupDifferential");
        }

        public static string DatabaseBackupError()
        {
            return Get("DatabaseBackupError");
        }

        public static string DatabaseBackupFinishedFormat()
        {
            return Get("DatabaseBackupFinishedFormat");
        }

        public static string DatabaseFileVersionNotFound()
        {
            return Get("DatabaseFileVersionNotFound");
        }

        public static string DatabaseInformation()
        {
            return Get("DatabaseInformation");
        }

        public static string DatabaseName()
        {
            return Get("DatabaseName");
        }

        public static string DatabaseNotFoundFormat()
        {
            return Get("DatabaseNotFoundFormat");
        }

        public static string DatabaseRebackupFormat()
        {
            return Get("DatabaseRebackupFormat");
        }

        public static string DatabaseSelectionTypeFormat()
        {
            return Get("DatabaseSelectionTypeFormat");
        }

        public static string DatabaseSeparator()
        {
            return Get("DatabaseSeparator");
        }

        public static string DatabasesCopied()
        {
            return Get("DatabasesCopied");
        }

        public static string DatabasesCopiedLabel()
        {
            return Get("DatabasesCopiedLabel");
        }

        public static string DatabasesFailedCount()
        {
            return Get("DatabasesFailedCount");
        }

        public static string DatabasesFailedLabel()
        {
            return Get("DatabasesFailedLabel");
        }

        public static string DatabasesFormat()
        {
            return Get("DatabasesFormat");
        }

        public static string DefaultFolder()
        {
            return Get("DefaultFolder");
        }

        public static string DefaultGuestId()
        {
            return Get("DefaultGuestId");
        }

        public static string DefaultPlanFolder()
        {
            return Get("DefaultPlanFolder");
        }

        public static string DefaultText()
        {
            return Get("DefaultText");
        }

        public static string DeleteCommandsCount()
        {
            return Get("DeleteCommandsCount");
        }

        public static string DeleteCommandsNotSupported()
        {
            return Get("DeleteCommandsNotSupported");
        }

        public static string DeleteError()
        {
            return Get("DeleteError");
        }

        public static string DeleteQueueFull()
        {
            return Get("DeleteQueueFull");
        }

        public static string DeleteSnapshotFailed()
        {
            return Get("DeleteSnapshotFailed");
        }

        public static string DeletedFilesCaption()
        {
            return Get("DeletedFilesCaption");
        }

        public static string DeletingDelayAfter()
        {
            return Get("DeletingDelayAfter");
        }

        public static string DeletingDisks()
        {
            return Get("DeletingDisks");
        }

        public static string DeletingFiles()
        {
            return Get("DeletingFiles");
        }

        public static string DeletingMachine()
        {
            return Get("DeletingMachine");
        }

        public static string DeletingOldVersions()
        {
            return Get("DeletingOldVersions");
        }

        public static string Destination()
        {
            return Get("Destination");
        }

        public static string DestinationDiskDoesNotExistFormat()
        {
            return Get("DestinationDiskDoesNotExistFormat");
        }

        public static string DetailedReportCreationFailed()
        {
            return Get("DetailedReportCreationFailed");
        }

        public static string DetailedReportFileWillBeSkipped()
        {
            return Get("DetailedReportFileWillBeSkipped");
        }

        public static string DevicePrefix()
        {
            return Get("DevicePrefix");
        }

        public static string DiffDisksFolderName()
        {
            return Get("DiffDisksFolderName");
        }

        public static string DifferencingDiskExtension()
        {
            return Get("DifferencingDiskExtension");
        }

        public static string DirectorySuffix()
        {
            return Get("DirectorySuffix");
        }

        public static string DiskCbtInfoLog()
        {
            return Get("DiskCbtInfoLog");
        }

        public static string DiskEntryNotFound
        {
            get { return Get("DiskEntryNotFound"); }
        }

        public static string DiskEntryNotFoundForRestore
        {
            get { return Get("DiskEntryNotFoundForRestore"); }
        }

        public static string DiskExcludedLog()
        {
            return Get("DiskExcludedLog");
        }

        public static string DiskNameFormat()
        {
            return Get("DiskNameFormat");
        }

        public static string DiskVersionNotFound
        {
            get { return Get("DiskVersionNotFound"); }
        }

        public static string DiskVersionNotFoundForRestore
        {
            get { return Get("DiskVersionNotFoundForRestore"); }
        }

        public static string DisposingStreamsLog()
        {
            return Get("DisposingStreamsLog");
        }

        public static string Dj()
        {
            return Get("Dj");
        }

        public static string DownloadFinished()
        {
            return Get("DownloadFinished");
        }

        public static string Dy()
        {
            return Get("Dy");
        }

        public static string E()
        {
            return Get("E");
        }

        public static string EB()
        {
            return Get("EB");
        }

        public static string EC()
        {
            return Get("EC");
        }

        public static string ED()
        {
            return Get("ED");
        }

        public static string EE()
        {
            return Get("EE");
        }

        public static string EF()
        {
            return Get("EF");
        }

        public static string EG()
        {
            return Get("EG");
        }

        public static string EH()
        {
            return Get("EH");
        }

        public static string EI()
        {
            return Get("EI");
        }

        public static string EJ()
        {
            return Get("EJ");
        }

        public static string EK()
        {
            return Get("EK");
        }

        public static string EL()
        {
            return Get("EL");
        }

        public static string EM()
        {
            return Get("EM");
        }

        public static string EN()
        {
            return Get("EN");
        }

        public static string EO()
        {
            return Get("EO");
        }

        public static string EP()
        {
            return Get("EP");
        }

        public static string EQ()
        {
            return Get("EQ");
        }

        public static string ER()
        {
            return Get("ER");
        }

        public static string ES()
        {
            return Get("ES");
        }

        public static string ET()
        {
            return Get("ET");
        }

        public static string EU()
        {
            return Get("EU");
        }

        public static string EV()
        {
            return Get("EV");
        }

        public static string EW()
        {
            return Get("EW");
        }

        public static string EX()
        {
            return Get("EX");
        }

        public static string Eb()
        {
            return Get("Eb");
        }

        public static string Ec()
        {
            return Get("Ec");
        }

        public static string Ed()
        {
            return Get("Ed");
        }

        public static string Ee()
        {
            return Get("Ee");
        }

        public static string Ef()
        {
            return Get("Ef");
        }

        public static string Eg()
        {
            return Get("Eg");
        }

        public static string Eh()
        {
            return Get("Eh");
        }

        public static string Ei()
        {
            return Get("Ei");
        }

        public static string Ej()
        {
            return Get("Ej");
        }

        public static string Ek()
        {
            return Get("Ek");
        }

        public static string El()
        {
            return Get("El");
        }

        public static string ElapsedTime()
        {
            return Get("ElapsedTime");
        }

        public static string ElapsedTimeCaption()
        {
            return Get("ElapsedTimeCaption");
        }

        public static string ElapsedTimeLabel()
        {
            return Get("ElapsedTimeLabel");
        }

        public static string Em()
        {
            return Get("Em");
        }

        public static string Email()
        {
            return Get("Email");
        }

        public static string EmailApplicationName()
        {
            return Get("EmailApplicationName");
        }

        public static string EmailBodyApplicationTitle()
        {
            return Get("EmailBodyApplicationTitle");
        }

        public static string EmailBodyBackupTargetPath()
        {
            return Get("EmailBodyBackupTargetPath");
        }

        public static string EmailBodyBackupTime()
        {
            return Get("EmailBodyBackupTime");
        }

        public static string EmailBodyBucketTitle()
        {
            return Get("EmailBodyBucketTitle");
        }

        public static string EmailBodyEmailTitle()
        {
            return Get("EmailBodyEmailTitle");
        }

        public static string EmailBodyFilesDeleted()
        {
            return Get("EmailBodyFilesDeleted");
        }

        public static string EmailBodyFilesUploaded()
        {
            return Get("EmailBodyFilesUploaded");
        }

        public static string EmailBodyPostExecCmd()
        {
            return Get("EmailBodyPostExecCmd");
        }

        public static string EmailBodyPostResultState()
        {
            return Get("EmailBodyPostResultState");
        }

        public static string EmailBodyPreExecCmd()
        {
            return Get("EmailBodyPreExecCmd");
        }

        public static string EmailBodyPreResultState()
        {
            return Get("EmailBodyPreResultState");
        }

        public static string EmailBodyProfileNameTitle()
        {
            return Get("EmailBodyProfileNameTitle");
        }

        public static string EmailBodyResultState()
        {
            return Get("EmailBodyResultState");
        }

        public static string EmailBodyResultStateCompletedWithErrors()
        {
            return Get("EmailBodyResultStateCompletedWithErrors");
        }

        public static string EmailBodyResultStateNoErrors()
        {
            return Get("EmailBodyResultStateNoErrors");
        }

        public static string EmailBodyTotalUploaded()
        {
            return Get("EmailBodyTotalUploaded");
        }

        public static string EmailBodyUserNameTitle()
        {
            return Get("EmailBodyUserNameTitle");
        }

        public static string EmailBodyVersionTitle()
        {
            return Get("EmailBodyVersionTitle");
        }

        public static string EmailCaption()
        {
            return Get("EmailCaption");
        }

        public static string EmailLabel()
        {
            return Get("EmailLabel");
        }

        public static string EmailNotSent()
        {
            return Get("EmailNotSent");
        }

        public static string EmailPlanName()
        {
            return Get("EmailPlanName");
        }

        public static string EmailVersion()
        {
            return Get("EmailVersion");
        }

        public static string EmptyFolderDeletionTime()
        {
            return Get("EmptyFolderDeletionTime");
        }

        public static string EmptyText()
        {
            return Get("EmptyText");
        }

        public static string En()
        {
            return Get("En");
        }

        public static string EnumerationCanceled()
        {
            return Get("EnumerationCanceled");
        }

        public static string Eo()
        {
            return Get("Eo");
        }

        public static string Ep()
        {
            return Get("Ep");
        }

        public static string Eq()
        {
            return Get("Eq");
        }

        public static string Er()
        {
            return Get("Er");
        }

        public static string ErrorBackupTargetPathWasNotFoundInEndPoint()
        {
            return Get("ErrorBackupTargetPathWasNotFoundInEndPoint");
        }

        public static string ErrorCannotCopyDimMetadata()
        {
            return Get("ErrorCannotCopyDimMetadata");
        }

        public static string ErrorCannotDeleteOldFolder()
        {
            return Get("ErrorCannotDeleteOldFolder");
        }

        public static string ErrorCannotDeleteTempInfoFile()
        {
            return Get("ErrorCannotDeleteTempInfoFile");
        }

        public static string ErrorCouldNotFindSystemDisk()
        {
            return Get("ErrorCouldNotFindSystemDisk");
        }

        public static string ErrorCountersFailed()
        {
            return Get("ErrorCountersFailed");
        }

        public static string ErrorCriticalErrorWhileBackupOperation()
        {
            return Get("ErrorCriticalErrorWhileBackupOperation");
        }

        public static string ErrorFolderWasNotFound()
        {
            return Get("ErrorFolderWasNotFound");
        }

        public static string ErrorMissingFilesInCloudStorage()
        {
            return Get("ErrorMissingFilesInCloudStorage");
        }

        public static string ErrorNotificationNotSent()
        {
            return Get("ErrorNotificationNotSent");
        }

        public static string ErrorPlanHashFolderWasNotFound()
        {
            return Get("ErrorPlanHashFolderWasNotFound");
        }

        public static string ErrorReleasingConfigFile()
        {
            return Get("ErrorReleasingConfigFile");
        }

        public static string ErrorRestartedDueToStartingTransfer()
        {
            return Get("ErrorRestartedDueToStartingTransfer");
        }

        public static string ErrorTargetPathsNoLongerAvailable()
        {
            return Get("ErrorTargetPathsNoLongerAvailable");
        }

        public static string ErrorVssIssue()
        {
            return Get("ErrorVssIssue");
        }

        public static string ErrorWritingEndOfExecutionMessage()
        {
            return Get("ErrorWritingEndOfExecutionMessage");
        }

        public static string Es()
        {
            return Get("Es");
        }

        public static string Et()
        {
            return Get("Et");
        }

        public static string Eu()
        {
            return Get("Eu");
        }

        public static string Ev()
        {
            return Get("Ev");
        }

        public static string Ew()
        {
            return Get("Ew");
        }

        public static string Ex()
        {
            return Get("Ex");
        }

        public static string ExchangeNotSupported()
        {
            return Get("ExchangeNotSupported");
        }

        public static string ExpdpExport()
        {
            return Get("ExpdpExport");
        }

        public static string ExportJobNotFound()
        {
            return Get("ExportJobNotFound");
        }

        public static string F()
        {
            return Get("F");
        }

        public static string FC()
        {
            return Get("FC");
        }

        public static string FD()
        {
            return Get("FD");
        }

        public static string FE()
        {
            return Get("FE");
        }

        public static string Fa()
        {
            return Get("Fa");
        }

        public static string Failed()
        {
            return Get("Failed");
        }

        public static string FailedCountFormat()
        {
            return Get("FailedCountFormat");
        }

        public static string FailedCountOnCancelFormat()
        {
            return Get("FailedCountOnCancelFormat");
        }

        public static string FailedFilesCaption()
        {
            return Get("FailedFilesCaption");
        }

        public static string Fc()
        {
            return Get("Fc");
        }

        public static string Fd()
        {
            return Get("Fd");
        }

        public static string FileAccessError()
        {
            return Get("FileAccessError");
        }

        public static string FileLevelRestoreFailed()
        {
            return Get("FileLevelRestoreFailed");
        }

        public static string FileMoreSizeLimitError()
        {
            return Get("FileMoreSizeLimitError");
        }

        public static string FileMoreSizeLimitFound()
        {
            return Get("FileMoreSizeLimitFound");
        }

        public static string FileSizeLimitExceeded()
        {
            return Get("FileSizeLimitExceeded");
        }

        public static string FileVersionAlreadyTaken()
        {
            return Get("FileVersionAlreadyTaken");
        }

        public static string FilesDeletedLabel()
        {
            return Get("FilesDeletedLabel");
        }

        public static string FilesDetails()
        {
            return Get("FilesDetails");
        }

        public static string FilesFoldersBackedUp()
        {
            return Get("FilesFoldersBackedUp");
        }

        public static string FilesFoldersFailedToBackup()
        {
            return Get("FilesFoldersFailedToBackup");
        }

        public static string FilesFoldersToBackup()
        {
            return Get("FilesFoldersToBackup");
        }

        public static string FilesNotBackedUp()
        {
            return Get("FilesNotBackedUp");
        }

        public static string FilesToDelete()
        {
            return Get("FilesToDelete");
        }

        public static string FilesToDeleteCount()
        {
            return Get("FilesToDeleteCount");
        }

        public static string FilesToDeleteFormat()
        {
            return Get("FilesToDeleteFormat");
        }

        public static string FilesTooLong()
        {
            return Get("FilesTooLong");
        }

        public static string FilesUnderDelayedRestore
        {
            get { return Get("FilesUnderDelayedRestore"); }
        }

        public static string FilesUploadedLabel()
        {
            return Get("FilesUploadedLabel");
        }

        public static string FinishOfImport()
        {
            return Get("FinishOfImport");
        }

        public static string Finished()
        {
            return Get("Finished");
        }

        public static string FinishedFinalizingEC2()
        {
            return Get("FinishedFinalizingEC2");
        }

        public static string FolderSeparator()
        {
            return Get("FolderSeparator");
        }

        public static string FormatVersion()
        {
            return Get("FormatVersion");
        }

        public static string Fu()
        {
            return Get("Fu");
        }

        public static string Full()
        {
            return Get("Full");
        }

        public static string FullOffline()
        {
            return Get("FullOffline");
        }

        public static string FullOnlyDatabaseName()
        {
            return Get("FullOnlyDatabaseName");
        }

        public static string FullWillBeDoneFormat()
        {
            return Get("FullWillBeDoneFormat");
        }

        public static string G()
        {
            return Get("G");
        }

        public static string GA()
        {
            return Get("GA");
        }

        public static string GB()
        {
            return Get("GB");
        }

        public static string GC()
        {
            return Get("GC");
        }

        public static string GD()
        {
            return Get("GD");
        }

        public static string GE()
        {
            return Get("GE");
        }

        public static string GF()
        {
            return Get("GF");
        }

        public static string GG()
        {
            return Get("GG");
        }

        public static string GH()
        {
            return Get("GH");
        }

        public static string GI()
        {
            return Get("GI");
        }

        public static string GJ()
        {
            return Get("GJ");
        }

        public static string GK()
        {
            return Get("GK");
        }

        public static string GL()
        {
            return Get("GL");
        }

        public static string GM()
        {
            return Get("GM");
        }

        public static string GN()
        {
            return Get("GN");
        }

        public static string GO()
        {
            return Get("GO");
        }

        public static string GP()
        {
            return Get("GP");
        }

        public static string Ga()
        {
            return Get("Ga");
        }

        public static string Gb()
        {
            return Get("Gb");
        }

        public static string Gc()
        {
            return Get("Gc");
        }

        public static string GceInstanceNameSuffix()
        {
            return Get("GceInstanceNameSuffix");
        }

        public static string Gd()
        {
            return Get("Gd");
        }

        public static string Ge()
        {
            return Get("Ge");
        }

        public static string GeneratingReportEntries()
        {
            return Get("GeneratingReportEntries");
        }

        public static string GettingExistingMachineDisks()
        {
            return Get("GettingExistingMachineDisks");
        }

        public static string Gf()
        {
            return Get("Gf");
        }

        public static string GfsJobNotFound()
        {
            return Get("GfsJobNotFound");
        }

        public static string Gg()
        {
            return Get("Gg");
        }

        public static string Gh()
        {
            return Get("Gh");
        }

        public static string Gi()
        {
            return Get("Gi");
        }

        public static string Gj()
        {
            return Get("Gj");
        }

        public static string Gk()
        {
            return Get("Gk");
        }

        public static string Gl()
        {
            return Get("Gl");
        }

        public static string Gm()
        {
            return Get("Gm");
        }

        public static string Gn()
        {
            return Get("Gn");
        }

        public static string Go()
        {
            return Get("Go");
        }

        public static string GuestOsNotFound()
        {
            return Get("GuestOsNotFound");
        }

        public static string H()
        {
            return Get("H");
        }

        public static string HistoryPathDoesntMatchPattern()
        {
            return Get("HistoryPathDoesntMatchPattern");
        }

        public static string HostLabel()
        {
            return Get("HostLabel");
        }

        public static string HostNotFound
        {
            get { return Get("HostNotFound"); }
        }

        public static string HybridConnectionNotFound()
        {
            return Get("HybridConnectionNotFound");
        }

        public static string HybridPathNotExists()
        {
            return Get("HybridPathNotExists");
        }

        public static string HybridServiceStopping()
        {
            return Get("HybridServiceStopping");
        }

        public static string I()
        {
            return Get("I");
        }

        public static string IH()
        {
            return Get("IH");
        }

        public static string II()
        {
            return Get("II");
        }

        public static string IJ()
        {
            return Get("IJ");
        }

        public static string Ih()
        {
            return Get("Ih");
        }

        public static string Ii()
        {
            return Get("Ii");
        }

        public static string Ij()
        {
            return Get("Ij");
        }

        public static string ImageCreatedPrefix()
        {
            return Get("ImageCreatedPrefix");
        }

        public static string ImageFileFormatFormat()
        {
            return Get("ImageFileFormatFormat");
        }

        public static string ImageFileNameFormat()
        {
            return Get("ImageFileNameFormat");
        }

        public static string ImageIdFilter()
        {
            return Get("ImageIdFilter");
        }

        public static string ImportFailed()
        {
            return Get("ImportFailed");
        }

        public static string ImportFilesNotUploaded()
        {
            return Get("ImportFilesNotUploaded");
        }

        public static string ImportInformationRetrieved()
        {
            return Get("ImportInformationRetrieved");
        }

        public static string ImportJobExpired()
        {
            return Get("ImportJobExpired");
        }

        public static string ImportJobFinished()
        {
            return Get("ImportJobFinished");
        }

        public static string ImportJobLocation()
        {
            return Get("ImportJobLocation");
        }

        public static string ImportJobProgress()
        {
            return Get("ImportJobProgress");
        }

        public static string ImportJobStopProgress()
        {
            return Get("ImportJobStopProgress");
        }

        public static string ImportJobWarning()
        {
            return Get("ImportJobWarning");
        }

        public static string ImportSettingsJobType()
        {
            return Get("ImportSettingsJobType");
        }

        public static string ImportTaskNotFound()
        {
            return Get("ImportTaskNotFound");
        }

        public static string ImportTaskStatusFormat()
        {
            return Get("ImportTaskStatusFormat");
        }

        public static string InCurrentVersionGcePlan()
        {
            return Get("InCurrentVersionGcePlan");
        }

        public static string InUseFilesSkipped()
        {
            return Get("InUseFilesSkipped");
        }

        public static string InfoBackupPlanCanceled
        {
            get { return Get("InfoBackupPlanCanceled"); }
        }

        public static string InfoTotalFilesToBackup2
        {
            get { return Get("InfoTotalFilesToBackup2"); }
        }

        public static string InitCreate()
        {
            return Get("InitCreate");
        }

        public static string Insert()
        {
            return Get("Insert");
        }

        public static string InstanceName()
        {
            return Get("InstanceName");
        }

        public static string InstanceNameFormat()
        {
            return Get("InstanceNameFormat");
        }

        public static string InstanceNameSuffix()
        {
            return Get("InstanceNameSuffix");
        }

        public static string InstanceNotFound()
        {
            return Get("InstanceNotFound");
        }

        public static string IntegrityCheckStartedAfter()
        {
            return Get("IntegrityCheckStartedAfter");
        }

        public static string InvalidDatabaseStateErrorFormat()
        {
            return Get("InvalidDatabaseStateErrorFormat");
        }

        public static string InvalidMailPath()
        {
            return Get("InvalidMailPath");
        }

        public static string InvalidRecoveryModelErrorFormat()
        {
            return Get("InvalidRecoveryModelErrorFormat");
        }

        public static string InvalidUploadQueueSettings()
        {
            return Get("InvalidUploadQueueSettings");
        }

        public static string ItemFound()
        {
            return Get("ItemFound");
        }

        public static string ItemWaitingForResume()
        {
            return Get("ItemWaitingForResume");
        }

        public static string J()
        {
            return Get("J");
        }

        public static string JobName()
        {
            return Get("JobName");
        }

        public static string K()
        {
            return Get("K");
        }

        public static string L()
        {
            return Get("L");
        }

        public static string LabelContentSelectedFolderTitle()
        {
            return Get("LabelContentSelectedFolderTitle");
        }

        public static string LabelInstanceName()
        {
            return Get("LabelInstanceName");
        }

        public static string LineBreak()
        {
            return Get("LineBreak");
        }

        public static string ListSeparator()
        {
            return Get("ListSeparator");
        }

        public static string LogBackupDisabledFormat()
        {
            return Get("LogBackupDisabledFormat");
        }

        public static string LogCollectingVolumes()
        {
            return Get("LogCollectingVolumes");
        }

        public static string LogContentFolderIsExists()
        {
            return Get("LogContentFolderIsExists");
        }

        public static string LogContentFolderNotFound()
        {
            return Get("LogContentFolderNotFound");
        }

        public static string LogCreatingSnapshot()
        {
            return Get("LogCreatingSnapshot");
        }

        public static string LogDeleteOldContent()
        {
            return Get("LogDeleteOldContent");
        }

        public static string LogFilesHistoryPathTemplate()
        {
            return Get("LogFilesHistoryPathTemplate");
        }

        public static string LogFolderCreated()
        {
            return Get("LogFolderCreated");
        }

        public static string LogFolderError()
        {
            return Get("LogFolderError");
        }

        public static string LogImageImported()
        {
            return Get("LogImageImported");
        }

        public static string LogImageLookup()
        {
            return Get("LogImageLookup");
        }

        public static string LogInstanceCreated()
        {
            return Get("LogInstanceCreated");
        }

        public static string LogLastDeviceName()
        {
            return Get("LogLastDeviceName");
        }

        public static string LogRemoteExecNotRunning()
        {
            return Get("LogRemoteExecNotRunning");
        }

        public static string LogRemoteExecutorResolved()
        {
            return Get("LogRemoteExecutorResolved");
        }

        public static string LogRemoteSessionCreated()
        {
            return Get("LogRemoteSessionCreated");
        }

        public static string LogRestoredVolumes()
        {
            return Get("LogRestoredVolumes");
        }

        public static string LogSearchMetafile()
        {
            return Get("LogSearchMetafile");
        }

        public static string LogSettingTags()
        {
            return Get("LogSettingTags");
        }

        public static string LogSnapshotCount()
        {
            return Get("LogSnapshotCount");
        }

        public static string LogSnapshotCreated()
        {
            return Get("LogSnapshotCreated");
        }

        public static string LogSubfoldersInContentFolderExists()
        {
            return Get("LogSubfoldersInContentFolderExists");
        }

        public static string LogTempInstanceStarted()
        {
            return Get("LogTempInstanceStarted");
        }

        public static string LogTempInstanceTerminated()
        {
            return Get("LogTempInstanceTerminated");
        }

        public static string LogTotalCountOfFilesForRetention()
        {
            return Get("LogTotalCountOfFilesForRetention");
        }

        public static string LogTransferToken()
        {
            return Get("LogTransferToken");
        }

        public static string LogVolumeAttached()
        {
            return Get("LogVolumeAttached");
        }

        public static string LogVolumeCreated()
        {
            return Get("LogVolumeCreated");
        }

        public static string LogVolumesCreatedCount()
        {
            return Get("LogVolumesCreatedCount");
        }

        public static string LogWaitRemoteRestoreError()
        {
            return Get("LogWaitRemoteRestoreError");
        }

        public static string M()
        {
            return Get("M");
        }

        public static string MailReportDeleteCount()
        {
            return Get("MailReportDeleteCount");
        }

        public static string MailReportEmail()
        {
            return Get("MailReportEmail");
        }

        public static string MailReportFailed()
        {
            return Get("MailReportFailed");
        }

        public static string MailReportFilesUploaded()
        {
            return Get("MailReportFilesUploaded");
        }

        public static string MailReportOriginalProcessedDataSize()
        {
            return Get("MailReportOriginalProcessedDataSize");
        }

        public static string MailReportPlanPath()
        {
            return Get("MailReportPlanPath");
        }

        public static string MailReportPlanRunDuration()
        {
            return Get("MailReportPlanRunDuration");
        }

        public static string MailReportPlanStorageAccount()
        {
            return Get("MailReportPlanStorageAccount");
        }

        public static string MailReportPostActionState()
        {
            return Get("MailReportPostActionState");
        }

        public static string MailReportPostCmdLine()
        {
            return Get("MailReportPostCmdLine");
        }

        public static string MailReportPreActionState()
        {
            return Get("MailReportPreActionState");
        }

        public static string MailReportPreCmdLine()
        {
            return Get("MailReportPreCmdLine");
        }

        public static string MailReportProductName()
        {
            return Get("MailReportProductName");
        }

        public static string MailReportSucceeded()
        {
            return Get("MailReportSucceeded");
        }

        public static string MailReportTaskPlanName()
        {
            return Get("MailReportTaskPlanName");
        }

        public static string MailReportTaskVersion()
        {
            return Get("MailReportTaskVersion");
        }

        public static string MailReportUploadSize()
        {
            return Get("MailReportUploadSize");
        }

        public static string MailReportUserName()
        {
            return Get("MailReportUserName");
        }

        public static string MainBackupMode()
        {
            return Get("MainBackupMode");
        }

        public static string ManualStop()
        {
            return Get("ManualStop");
        }

        public static string MetafileDownloadFailed()
        {
            return Get("MetafileDownloadFailed");
        }

        public static string MetafileNotFound()
        {
            return Get("MetafileNotFound");
        }

        public static string MetafileVersionNotFound()
        {
            return Get("MetafileVersionNotFound");
        }

        public static string MissedBackupFormat()
        {
            return Get("MissedBackupFormat");
        }

        public static string MissedBackupHistoryFormat()
        {
            return Get("MissedBackupHistoryFormat");
        }

        public static string MountFolderName()
        {
            return Get("MountFolderName");
        }

        public static string MsgSuccessfullyFinishingBackupExecution()
        {
            return Get("MsgSuccessfullyFinishingBackupExecution");
        }

        public static string MultiDeleteOverflow()
        {
            return Get("MultiDeleteOverflow");
        }

        public static string MultiDeleteRange()
        {
            return Get("MultiDeleteRange");
        }

        public static string MultipleVmsFoundLog()
        {
            return Get("MultipleVmsFoundLog");
        }

        public static string N()
        {
            return Get("N");
        }

        public static string NameLabel()
        {
            return Get("NameLabel");
        }

        public static string NameTagKey()
        {
            return Get("NameTagKey");
        }

        public static string NativeMailMessage()
        {
            return Get("NativeMailMessage");
        }

        public static string NoDatastoreFound
        {
            get { return Get("NoDatastoreFound"); }
        }

        public static string NoPreviousFullFormat()
        {
            return Get("NoPreviousFullFormat");
        }

        public static string NoSnapshots()
        {
            return Get("NoSnapshots");
        }

        public static string NotEnoughFreeSpace()
        {
            return Get("NotEnoughFreeSpace");
        }

        public static string NotSnowballed()
        {
            return Get("NotSnowballed");
        }

        public static string NotificationErrorHttpReport()
        {
            return Get("NotificationErrorHttpReport");
        }

        public static string NullFileError()
        {
            return Get("NullFileError");
        }

        public static string NumberOfFilesCounter()
        {
            return Get("NumberOfFilesCounter");
        }

        public static string O()
        {
            return Get("O");
        }

        public static string ObjectEntryNotFound
        {
            get { return Get("ObjectEntryNotFound"); }
        }

        public static string OpeningBlockFilesLog()
        {
            return Get("OpeningBlockFilesLog");
        }

        public static string OperationCancelled()
        {
            return Get("OperationCancelled");
        }

        public static string OperationError()
        {
            return Get("OperationError");
        }

        public static string OperationWarning()
        {
            return Get("OperationWarning");
        }

        public static string P()
        {
            return Get("P");
        }

        public static string ParallelBackupFailed()
        {
            return Get("ParallelBackupFailed");
        }

        public static string ParallelBackupFinished()
        {
            return Get("ParallelBackupFinished");
        }

        public static string ParallelBackupMode()
        {
            return Get("ParallelBackupMode");
        }

        public static string ParallelJobRunningFormat()
        {
            return Get("ParallelJobRunningFormat");
        }

        public static string PathNotExists()
        {
            return Get("PathNotExists");
        }

        public static string PathSeparator()
        {
            return Get("PathSeparator");
        }

        public static string PendingError()
        {
            return Get("PendingError");
        }

        public static string PlanHashFolderPattern()
        {
            return Get("PlanHashFolderPattern");
        }

        public static string PlanInstanceName()
        {
            return Get("PlanInstanceName");
        }

        public static string PlanNameLabel()
        {
            return Get("PlanNameLabel");
        }

        public static string PlanSummary()
        {
            return Get("PlanSummary");
        }

        public static string PlanTagKey()
        {
            return Get("PlanTagKey");
        }

        public static string PostActionCommandFormat()
        {
            return Get("PostActionCommandFormat");
        }

        public static string PostActionCommandLine()
        {
            return Get("PostActionCommandLine");
        }

        public static string PostActionExecutedCommand()
        {
            return Get("PostActionExecutedCommand");
        }

        public static string PostActionExecutedStatus()
        {
            return Get("PostActionExecutedStatus");
        }

        public static string PostActionFormat()
        {
            return Get("PostActionFormat");
        }

        public static string PostActionStatus()
        {
            return Get("PostActionStatus");
        }

        public static string PostActionStatusFormat()
        {
            return Get("PostActionStatusFormat");
        }

        public static string PostResultFormat()
        {
            return Get("PostResultFormat");
        }

        public static string PostgreSqlServiceFile01()
        {
            return Get("PostgreSqlServiceFile01");
        }

        public static string PostgreSqlServiceFile02()
        {
            return Get("PostgreSqlServiceFile02");
        }

        public static string PostgreSqlServiceFile03()
        {
            return Get("PostgreSqlServiceFile03");
        }

        public static string PostgreSqlServiceFile04()
        {
            return Get("PostgreSqlServiceFile04");
        }

        public static string PostgreSqlServiceFile05()
        {
            return Get("PostgreSqlServiceFile05");
        }

        public static string PostgreSqlServiceFile06()
        {
            return Get("PostgreSqlServiceFile06");
        }

        public static string PostgreSqlServiceFile07()
        {
            return Get("PostgreSqlServiceFile07");
        }

        public static string PostgreSqlServiceFile08()
        {
            return Get("PostgreSqlServiceFile08");
        }

        public static string PostgreSqlServiceFile09()
        {
            return Get("PostgreSqlServiceFile09");
        }

        public static string PostgreSqlServiceFile10()
        {
            return Get("PostgreSqlServiceFile10");
        }

        public static string PostgreSqlServiceFile11()
        {
            return Get("PostgreSqlServiceFile11");
        }

        public static string PostgreSqlServiceFile12()
        {
            return Get("PostgreSqlServiceFile12");
        }

        public static string PostgreSqlServiceFile13()
        {
            return Get("PostgreSqlServiceFile13");
        }

        public static string PostgreSqlServiceFile14()
        {
            return Get("PostgreSqlServiceFile14");
        }

        public static string PreActionArguments()
        {
            return Get("PreActionArguments");
        }

        public static string PreActionCommandFormat()
        {
            return Get("PreActionCommandFormat");
        }

        public static string PreActionCommandLine()
        {
            return Get("PreActionCommandLine");
        }

        public static string PreActionExecutedCommand()
        {
            return Get("PreActionExecutedCommand");
        }

        public static string PreActionExecutedStatus()
        {
            return Get("PreActionExecutedStatus");
        }

        public static string PreActionFormat()
        {
            return Get("PreActionFormat");
        }

        public static string PreActionStatus()
        {
            return Get("PreActionStatus");
        }

        public static string PreActionStatusFormat()
        {
            return Get("PreActionStatusFormat");
        }

        public static string PrepareConfigMinutes
        {
            get { return Get("PrepareConfigMinutes"); }
        }

        public static string PreparingBlockLevelFile
        {
            get { return Get("PreparingBlockLevelFile"); }
        }

        public static string PreparingRequiredFromBackup()
        {
            return Get("PreparingRequiredFromBackup");
        }

        public static string PreparingRequiredLog()
        {
            return Get("PreparingRequiredLog");
        }

        public static string PreparingRestoreDisk()
        {
            return Get("PreparingRestoreDisk");
        }

        public static string PreparingRestoreDiskName()
        {
            return Get("PreparingRestoreDiskName");
        }

        public static string PreparingRestoreFile
        {
            get { return Get("PreparingRestoreFile"); }
        }

        public static string PreparingTestFolder()
        {
            return Get("PreparingTestFolder");
        }

        public static string PreviousBackupDateMissing()
        {
            return Get("PreviousBackupDateMissing");
        }

        public static string PrivilegesInformation()
        {
            return Get("PrivilegesInformation");
        }

        public static string ProcessingDatabases()
        {
            return Get("ProcessingDatabases");
        }

        public static string ProcessingError()
        {
            return Get("ProcessingError");
        }

        public static string ProcessingNow()
        {
            return Get("ProcessingNow");
        }

        public static string ProcessingStorageGroups()
        {
            return Get("ProcessingStorageGroups");
        }

        public static string ProductNameLabel()
        {
            return Get("ProductNameLabel");
        }

        public static string ProductVersionCaption()
        {
            return Get("ProductVersionCaption");
        }

        public static string ProgramName()
        {
            return Get("ProgramName");
        }

        public static string ProgressSeparator()
        {
            return Get("ProgressSeparator");
        }

        public static string Q()
        {
            return Get("Q");
        }

        public static string R()
        {
            return Get("R");
        }

        public static string RMANBackup()
        {
            return Get("RMANBackup");
        }

        public static string RansomwareDetected()
        {
            return Get("RansomwareDetected");
        }

        public static string RansomwareFilesFoundIn()
        {
            return Get("RansomwareFilesFoundIn");
        }

        public static string ReadImportJobStatus()
        {
            return Get("ReadImportJobStatus");
        }

        public static string ReconnectedToDatacenter
        {
            get { return Get("ReconnectedToDatacenter"); }
        }

        public static string RegisteringBlockFileLog()
        {
            return Get("RegisteringBlockFileLog");
        }

        public static string RemoteErrorFormat()
        {
            return Get("RemoteErrorFormat");
        }

        public static string RemoteExecFailed()
        {
            return Get("RemoteExecFailed");
        }

        public static string RemoteRestorePlanName()
        {
            return Get("RemoteRestorePlanName");
        }

        public static string RemoteStatusFormat()
        {
            return Get("RemoteStatusFormat");
        }

        public static string RemovedEmptyDirectory()
        {
            return Get("RemovedEmptyDirectory");
        }

        public static string RemovingExistingMachine()
        {
            return Get("RemovingExistingMachine");
        }

        public static string ReportAccount()
        {
            return Get("ReportAccount");
        }

        public static string ReportAttrDays()
        {
            return Get("ReportAttrDays");
        }

        public static string ReportAttrNo()
        {
            return Get("ReportAttrNo");
        }

        public static string ReportAttrSize()
        {
            return Get("ReportAttrSize");
        }

        public static string ReportAttrYes()
        {
            return Get("ReportAttrYes");
        }

        public static string ReportBackupPrefix()
        {
            return Get("ReportBackupPrefix");
        }

        public static string ReportCompression()
        {
            return Get("ReportCompression");
        }

        public static string ReportDataCopied()
        {
            return Get("ReportDataCopied");
        }

        public static string ReportDataScanned()
        {
            return Get("ReportDataScanned");
        }

        public static string ReportDataToBackup()
        {
            return Get("ReportDataToBackup");
        }

        public static string ReportDateStart()
        {
            return Get("ReportDateStart");
        }

        public static string ReportDiff()
        {
            return Get("ReportDiff");
        }

        public static string ReportDuration()
        {
            return Get("ReportDuration");
        }

        public static string ReportElementDeletedFile()
        {
            return Get("ReportElementDeletedFile");
        }

        public static string ReportElementFailedFile()
        {
            return Get("ReportElementFailedFile");
        }

        public static string ReportElementFailedReason()
        {
            return Get("ReportElementFailedReason");
        }

        public static string ReportEncryption()
        {
            return Get("ReportEncryption");
        }

        public static string ReportErrors()
        {
            return Get("ReportErrors");
        }

        public static string ReportFileNameEncryption()
        {
            return Get("ReportFileNameEncryption");
        }

        public static string ReportFilesCopied()
        {
            return Get("ReportFilesCopied");
        }

        public static string ReportFilesDeleted()
        {
            return Get("ReportFilesDeleted");
        }

        public static string ReportFilesScanned()
        {
            return Get("ReportFilesScanned");
        }

        public static string ReportFilesToBackup()
        {
            return Get("ReportFilesToBackup");
        }

        public static string ReportFull()
        {
            return Get("ReportFull");
        }

        public static string ReportNo()
        {
            return Get("ReportNo");
        }

        public static string ReportOsPrefix()
        {
            return Get("ReportOsPrefix");
        }

        public static string ReportPlan()
        {
            return Get("ReportPlan");
        }

        public static string ReportResult()
        {
            return Get("ReportResult");
        }

        public static string ReportRootElement()
        {
            return Get("ReportRootElement");
        }

        public static string ReportSoftware()
        {
            return Get("ReportSoftware");
        }

        public static string ReportSoftwareValue()
        {
            return Get("ReportSoftwareValue");
        }

        public static string ReportSuffix()
        {
            return Get("ReportSuffix");
        }

        public static string ReportYes()
        {
            return Get("ReportYes");
        }

        public static string RestoreDestinationHasInvalidBytesPerSectorFormat()
        {
            return Get("RestoreDestinationHasInvalidBytesPerSectorFormat");
        }

        public static string RestoreFromDiskImageToDisk()
        {
            return Get("RestoreFromDiskImageToDisk");
        }

        public static string RestoreFromDiskImageToDiskWithMultiVolume()
        {
            return Get("RestoreFromDiskImageToDiskWithMultiVolume");
        }

        public static string RestoreFromDiskImageToVirtualDiskFile()
        {
            return Get("RestoreFromDiskImageToVirtualDiskFile");
        }

        public static string RestoreOnlyConnection()
        {
            return Get("RestoreOnlyConnection");
        }

        public static string RestorePlanDeleted()
        {
            return Get("RestorePlanDeleted");
        }

        public static string RestorePointLookupFailed
        {
            get { return Get("RestorePointLookupFailed"); }
        }

        public static string RestorePointNotFound
        {
            get { return Get("RestorePointNotFound"); }
        }

        public static string RestoreStatisticsInfo()
        {
            return Get("RestoreStatisticsInfo");
        }

        public static string RestoreTaskFailed
        {
            get { return Get("RestoreTaskFailed"); }
        }

        public static string RestoredFromTordaFenBackup()
        {
            return Get("RestoredFromTordaFenBackup");
        }

        public static string ResultFormat()
        {
            return Get("ResultFormat");
        }

        public static string ResumeSnowballing()
        {
            return Get("ResumeSnowballing");
        }

        public static string RetentionInProgress()
        {
            return Get("RetentionInProgress");
        }

        public static string RetriedErrorsFound()
        {
            return Get("RetriedErrorsFound");
        }

        public static string S()
        {
            return Get("S");
        }

        public static string SavingReportAsJson()
        {
            return Get("SavingReportAsJson");
        }

        public static string SavingReportInXmlFormat()
        {
            return Get("SavingReportInXmlFormat");
        }

        public static string ScanFinished()
        {
            return Get("ScanFinished");
        }

        public static string ScanSummary()
        {
            return Get("ScanSummary");
        }

        public static string ScannedData()
        {
            return Get("ScannedData");
        }

        public static string ScannedFilesFolders()
        {
            return Get("ScannedFilesFolders");
        }

        public static string SearchHybridCounters()
        {
            return Get("SearchHybridCounters");
        }

        public static string SearchImportSettings()
        {
            return Get("SearchImportSettings");
        }

        public static string SearchingVmByNameLog()
        {
            return Get("SearchingVmByNameLog");
        }

        public static string SecureConnection()
        {
            return Get("SecureConnection");
        }

        public static string SegmentSizeLimit()
        {
            return Get("SegmentSizeLimit");
        }

        public static string SelectOne()
        {
            return Get("SelectOne");
        }

        public static string SerializeDetailedReport()
        {
            return Get("SerializeDetailedReport");
        }

        public static string SettingsUploadInProgress()
        {
            return Get("SettingsUploadInProgress");
        }

        public static string ShowProcessInfoError()
        {
            return Get("ShowProcessInfoError");
        }

        public static string SignatureFileName()
        {
            return Get("SignatureFileName");
        }

        public static string SkippedDatabaseName()
        {
            return Get("SkippedDatabaseName");
        }

        public static string SkippedErrorsFound()
        {
            return Get("SkippedErrorsFound");
        }

        public static string SkippedVersion()
        {
            return Get("SkippedVersion");
        }

        public static string SnapshotDescriptionFormat()
        {
            return Get("SnapshotDescriptionFormat");
        }

        public static string SnapshotNameFormat()
        {
            return Get("SnapshotNameFormat");
        }

        public static string SnowballManifestNotFound()
        {
            return Get("SnowballManifestNotFound");
        }

        public static string SnowballNewPrefix()
        {
            return Get("SnowballNewPrefix");
        }

        public static string SnowballOldPrefix()
        {
            return Get("SnowballOldPrefix");
        }

        public static string SnowballRenamedFile()
        {
            return Get("SnowballRenamedFile");
        }

        public static string SomePathsNotFound()
        {
            return Get("SomePathsNotFound");
        }

        public static string SourceVmEntryNotFound
        {
            get { return Get("SourceVmEntryNotFound"); }
        }

        public static string SpaceFolder()
        {
            return Get("SpaceFolder");
        }

        public static string SpaceLimitUnknown()
        {
            return Get("SpaceLimitUnknown");
        }

        public static string SparseFile
        {
            get { return Get("SparseFile"); }
        }

        public static string SqlServerAuthentication()
        {
            return Get("SqlServerAuthentication");
        }

        public static string SqlServerInfoFormat()
        {
            return Get("SqlServerInfoFormat");
        }

        public static string SqlServerNameCaption()
        {
            return Get("SqlServerNameCaption");
        }

        public static string SshServiceStarted()
        {
            return Get("SshServiceStarted");
        }

        public static string StartFinalizingEC2()
        {
            return Get("StartFinalizingEC2");
        }

        public static string StartHybridCopyJob()
        {
            return Get("StartHybridCopyJob");
        }

        public static string StartRestoreImageFormat()
        {
            return Get("StartRestoreImageFormat");
        }

        public static string StartRestoringToEc2()
        {
            return Get("StartRestoringToEc2");
        }

        public static string StartRestoringToEc2API()
        {
            return Get("StartRestoringToEc2API");
        }

        public static string StartedBackupPrefix()
        {
            return Get("StartedBackupPrefix");
        }

        public static string StartedParallelBackupPrefix()
        {
            return Get("StartedParallelBackupPrefix");
        }

        public static string StartedPrefix()
        {
            return Get("StartedPrefix");
        }

        public static string StartingDownload()
        {
            return Get("StartingDownload");
        }

        public static string StartingRestoreToAzureHost()
        {
            return Get("StartingRestoreToAzureHost");
        }

        public static string StartingRestoredVirtualMachineForIntegrityCheck()
        {
            return Get("StartingRestoredVirtualMachineForIntegrityCheck");
        }

        public static string StartingSnowballing()
        {
            return Get("StartingSnowballing");
        }

        public static string StartingVM()
        {
            return Get("StartingVM");
        }

        public static string StartingVirtualMachine()
        {
            return Get("StartingVirtualMachine");
        }

        public static string StartingVmName()
        {
            return Get("StartingVmName");
        }

        public static string Status()
        {
            return Get("Status");
        }

        public static string StopImportJobs()
        {
            return Get("StopImportJobs");
        }

        public static string StopPreparation()
        {
            return Get("StopPreparation");
        }

        public static string StoppingBackupServiceFailed()
        {
            return Get("StoppingBackupServiceFailed");
        }

        public static string StoppingHybridServiceFailed()
        {
            return Get("StoppingHybridServiceFailed");
        }

        public static string StoppingVM()
        {
            return Get("StoppingVM");
        }

        public static string StorageCaption()
        {
            return Get("StorageCaption");
        }

        public static string StorageUrl()
        {
            return Get("StorageUrl");
        }

        public static string Succeeded()
        {
            return Get("Succeeded");
        }

        public static string SummaryFailed()
        {
            return Get("SummaryFailed");
        }

        public static string SummaryFrom()
        {
            return Get("SummaryFrom");
        }

        public static string SystemImageMutexName()
        {
            return Get("SystemImageMutexName");
        }

        public static string SystemImagePlanMutexName()
        {
            return Get("SystemImagePlanMutexName");
        }

        public static string T()
        {
            return Get("T");
        }

        public static string TakeNonBrokenFile()
        {
            return Get("TakeNonBrokenFile");
        }

        public static string TargetErrorDetails()
        {
            return Get("TargetErrorDetails");
        }

        public static string TargetErrorsFound()
        {
            return Get("TargetErrorsFound");
        }

        public static string TargetPathSuffix()
        {
            return Get("TargetPathSuffix");
        }

        public static string TaskFinishedWaitingForResume()
        {
            return Get("TaskFinishedWaitingForResume");
        }

        public static string TempFilePrefix()
        {
            return Get("TempFilePrefix");
        }

        public static string TempInstanceName()
        {
            return Get("TempInstanceName");
        }

        public static string TestFolderSeparator()
        {
            return Get("TestFolderSeparator");
        }

        public static string TestRestoreLoggerName()
        {
            return Get("TestRestoreLoggerName");
        }

        public static string TestRestoreReportTitle()
        {
            return Get("TestRestoreReportTitle");
        }

        public static string ThumbnailFilePattern()
        {
            return Get("ThumbnailFilePattern");
        }

        public static string ThumbnailTimeFormat()
        {
            return Get("ThumbnailTimeFormat");
        }

        public static string ThumbnailsArchiveNameFormat()
        {
            return Get("ThumbnailsArchiveNameFormat");
        }

        public static string ThumbnailsFolderName()
        {
            return Get("ThumbnailsFolderName");
        }

        public static string TimeSpanFormat()
        {
            return Get("TimeSpanFormat");
        }

        public static string TimeSpanToCheckRunTimeSpan()
        {
            return Get("TimeSpanToCheckRunTimeSpan");
        }

        public static string ToDiskLabel()
        {
            return Get("ToDiskLabel");
        }

        public static string TotalLimitExceeded()
        {
            return Get("TotalLimitExceeded");
        }

        public static string TotalLimitInfo()
        {
            return Get("TotalLimitInfo");
        }

        public static string TransferTokenFormat()
        {
            return Get("TransferTokenFormat");
        }

        public static string TryingUseBackupPrivilege()
        {
            return Get("TryingUseBackupPrivilege");
        }

        public static string TryingUseRestorePrivilege()
        {
            return Get("TryingUseRestorePrivilege");
        }

        public static string U()
        {
            return Get("U");
        }

        public static string UnexpectedRemoteSession()
        {
            return Get("UnexpectedRemoteSession");
        }

        public static string UnknownFileFormatFormat()
        {
            return Get("UnknownFileFormatFormat");
        }

        public static string UnknownLimit()
        {
            return Get("UnknownLimit");
        }

        public static string UnknownRestoreType()
        {
            return Get("UnknownRestoreType");
        }

        public static string UnmountingDisks()
        {
            return Get("UnmountingDisks");
        }

        public static string UnsecureConnection()
        {
            return Get("UnsecureConnection");
        }

        public static string UpdateDescription()
        {
            return Get("UpdateDescription");
        }

        public static string UpdateSnowballStatus()
        {
            return Get("UpdateSnowballStatus");
        }

        public static string UploadFailed()
        {
            return Get("UploadFailed");
        }

        public static string UploadFailedFormat()
        {
            return Get("UploadFailedFormat");
        }

        public static string UploadInProgress()
        {
            return Get("UploadInProgress");
        }

        public static string UploadStatisticsErrorMessage()
        {
            return Get("UploadStatisticsErrorMessage");
        }

        public static string UploadStatisticsMessage()
        {
            return Get("UploadStatisticsMessage");
        }

        public static string UploadStopFailed()
        {
            return Get("UploadStopFailed");
        }

        public static string UploadStopped()
        {
            return Get("UploadStopped");
        }

        public static string UploadedFilesFormat()
        {
            return Get("UploadedFilesFormat");
        }

        public static string UploadedSizeLimitReached()
        {
            return Get("UploadedSizeLimitReached");
        }

        public static string UploadedWithFailedFiles()
        {
            return Get("UploadedWithFailedFiles");
        }

        public static string UploadingDiskLog()
        {
            return Get("UploadingDiskLog");
        }

        public static string UploadingDisks()
        {
            return Get("UploadingDisks");
        }

        public static string UploadingFilesFormat()
        {
            return Get("UploadingFilesFormat");
        }

        public static string UserCancelsSnowballRename()
        {
            return Get("UserCancelsSnowballRename");
        }

        public static string UserNameCaption()
        {
            return Get("UserNameCaption");
        }

        public static string UserNameFormat()
        {
            return Get("UserNameFormat");
        }

        public static string UserNameLabel()
        {
            return Get("UserNameLabel");
        }

        public static string V()
        {
            return Get("V");
        }

        public static string VALUE__ID0
        {
            get { return Get("VALUE__ID0"); }
        }

        public static string VALUE__ID1
        {
            get { return Get("VALUE__ID1"); }
        }

        public static string VALUE__ID10
        {
            get { return Get("VALUE__ID10"); }
        }

        public static string VALUE__ID11
        {
            get { return Get("VALUE__ID11"); }
        }

        public static string VALUE__ID12
        {
            get { return Get("VALUE__ID12"); }
        }

        public static string VALUE__ID13
        {
            get { return Get("VALUE__ID13"); }
        }

        public static string VALUE__ID14
        {
            get { return Get("VALUE__ID14"); }
        }

        public static string VALUE__ID15
        {
            get { return Get("VALUE__ID15"); }
        }

        public static string VALUE__ID16
        {
            get { return Get("VALUE__ID16"); }
        }

        public static string VALUE__ID17
        {
            get { return Get("VALUE__ID17"); }
        }

        public static string VALUE__ID18
        {
            get { return Get("VALUE__ID18"); }
        }

        public static string VALUE__ID19
        {
            get { return Get("VALUE__ID19"); }
        }

        public static string VALUE__ID2
        {
            get { return Get("VALUE__ID2"); }
        }

        public static string VALUE__ID20
        {
            get { return Get("VALUE__ID20"); }
        }

        public static string VALUE__ID21
        {
            get { return Get("VALUE__ID21"); }
        }

        public static string VALUE__ID23
        {
            get { return Get("VALUE__ID23"); }
        }

        public static string VALUE__ID24
        {
            get { return Get("VALUE__ID24"); }
        }

        public static string VALUE__ID25
        {
            get { return Get("VALUE__ID25"); }
        }

        public static string VALUE__ID26
        {
            get { return Get("VALUE__ID26"); }
        }

        public static string VALUE__ID27
        {
            get { return Get("VALUE__ID27"); }
        }

        public static string VALUE__ID28
        {
            get { return Get("VALUE__ID28"); }
        }

        public static string VALUE__ID29
        {
            get { return Get("VALUE__ID29"); }
        }

        public static string VALUE__ID3
        {
            get { return Get("VALUE__ID3"); }
        }

        public static string VALUE__ID4
        {
            get { return Get("VALUE__ID4"); }
        }

        public static string VALUE__ID5
        {
            get { return Get("VALUE__ID5"); }
        }

        public static string VALUE__ID6
        {
            get { return Get("VALUE__ID6"); }
        }

        public static string VALUE__ID7
        {
            get { return Get("VALUE__ID7"); }
        }

        public static string VALUE__ID8
        {
            get { return Get("VALUE__ID8"); }
        }

        public static string VerifierHostName()
        {
            return Get("VerifierHostName");
        }

        public static string VerifyFormat()
        {
            return Get("VerifyFormat");
        }

        public static string VersionLabel()
        {
            return Get("VersionLabel");
        }

        public static string VersionParameters()
        {
            return Get("VersionParameters");
        }

        public static string VersionPrefix()
        {
            return Get("VersionPrefix");
        }

        public static string VmApplyError
        {
            get { return Get("VmApplyError"); }
        }

        public static string VmListNotFound
        {
            get { return Get("VmListNotFound"); }
        }

        public static string VmNotFoundLog()
        {
            return Get("VmNotFoundLog");
        }

        public static string VmNotFoundOnHostLog()
        {
            return Get("VmNotFoundOnHostLog");
        }

        public static string VmNotSupportedByStorage()
        {
            return Get("VmNotSupportedByStorage");
        }

        public static string VmwareFlatSuffix()
        {
            return Get("VmwareFlatSuffix");
        }

        public static string VolumeIdSeparator()
        {
            return Get("VolumeIdSeparator");
        }

        public static string VolumeIsNotBoundToAnyDiskDrive()
        {
            return Get("VolumeIsNotBoundToAnyDiskDrive");
        }

        public static string VolumesCreatedPrefix()
        {
            return Get("VolumesCreatedPrefix");
        }

        public static string VssCompleteAlreadyCalled()
        {
            return Get("VssCompleteAlreadyCalled");
        }

        public static string VssCompleteBackup()
        {
            return Get("VssCompleteBackup");
        }

        public static string W()
        {
            return Get("W");
        }

        public static string WaitingDiskRestore()
        {
            return Get("WaitingDiskRestore");
        }

        public static string WaitingForDeleteQueue()
        {
            return Get("WaitingForDeleteQueue");
        }

        public static string WaitingForUploadQueue()
        {
            return Get("WaitingForUploadQueue");
        }

        public static string WaitingForUploads()
        {
            return Get("WaitingForUploads");
        }

        public static string WaitingOsStart()
        {
            return Get("WaitingOsStart");
        }

        public static string WarningCantAddAllFilesFromDir
        {
            get { return Get("WarningCantAddAllFilesFromDir"); }
        }

        public static string WarningCantAddAllNestedDirs
        {
            get { return Get("WarningCantAddAllNestedDirs"); }
        }

        public static string WebAccessBasePath()
        {
            return Get("WebAccessBasePath");
        }

        public static string WillRemoveEmptyDirectory()
        {
            return Get("WillRemoveEmptyDirectory");
        }

        public static string WindowsAuthentication()
        {
            return Get("WindowsAuthentication");
        }

        public static string WindowsInstanceStarted()
        {
            return Get("WindowsInstanceStarted");
        }

        public static string WritingDetailedReportEntries()
        {
            return Get("WritingDetailedReportEntries");
        }

        public static string X()
        {
            return Get("X");
        }

        public static string XmlIndentSymbol()
        {
            return Get("XmlIndentSymbol");
        }

        public static string Y()
        {
            return Get("Y");
        }

        public static string Z()
        {
            return Get("Z");
        }

        public static string aA()
        {
            return Get("aA");
        }

        public static string aB()
        {
            return Get("aB");
        }

        public static string aC()
        {
            return Get("aC");
        }

        public static string aD()
        {
            return Get("aD");
        }

        public static string aE()
        {
            return Get("aE");
        }

        public static string aF()
        {
            return Get("aF");
        }

        public static string aG()
        {
            return Get("aG");
        }

        public static string aH()
        {
            return Get("aH");
        }

        public static string aI()
        {
            return Get("aI");
        }

        public static string aJ()
        {
            return Get("aJ");
        }

        public static string aK()
        {
            return Get("aK");
        }

        public static string aL()
        {
            return Get("aL");
        }

        public static string aM()
        {
            return Get("aM");
        }

        public static string aN()
        {
            return Get("aN");
        }

        public static string aO()
        {
            return Get("aO");
        }

        public static string aP()
        {
            return Get("aP");
        }

        public static string aQ()
        {
            return Get("aQ");
        }

        public static string aR()
        {
            return Get("aR");
        }

        public static string aS()
        {
            return Get("aS");
        }

        public static string aT()
        {
            return Get("aT");
        }

        public static string aU()
        {
            return Get("aU");
        }

        public static string aV()
        {
            return Get("aV");
        }

        public static string aa()
        {
            return Get("aa");
        }

        public static string ab()
        {
            return Get("ab");
        }

        public static string ac()
        {
            return Get("ac");
        }

        public static string ad()
        {
            return Get("ad");
        }

        public static string ae()
        {
            return Get("ae");
        }

        public static string af()
        {
            return Get("af");
        }

        public static string ag()
        {
            return Get("ag");
        }

        public static string ah()
        {
            return Get("ah");
        }

        public static string ai()
        {
            return Get("ai");
        }

        public static string aj()
        {
            return Get("aj");
        }

        public static string ak()
        {
            return Get("ak");
        }

        public static string al()
        {
            return Get("al");
        }

        public static string am()
        {
            return Get("am");
        }

        public static string an()
        {
            return Get("an");
        }

        public static string ao()
        {
            return Get("ao");
        }

        public static string ap()
        {
            return Get("ap");
        }

        public static string aq()
        {
            return Get("aq");
        }

        public static string ar()
        {
            return Get("ar");
        }

        public static string @as()
        {
            return Get("as");
        }

        public static string at()
        {
            return Get("at");
        }

        public static string au()
        {
            return Get("au");
        }

        public static string av()
        {
            return Get("av");
        }

        public static string ba()
        {
            return Get("ba");
        }

        public static string bh()
        {
            return Get("bh");
        }

        public static string c()
        {
            return Get("c");
        }

        public static string cA()
        {
            return Get("cA");
        }

        public static string cB()
        {
            return Get("cB");
        }

        public static string cC()
        {
            return Get("cC");
        }

        public static string cD()
        {
            return Get("cD");
        }

        public static string cF()
        {
            return Get("cF");
        }

        public static string cH()
        {
            return Get("cH");
        }

        public static string cI()
        {
            return Get("cI");
        }

        public static string cJ()
        {
            return Get("cJ");
        }

        public static string cK()
        {
            return Get("cK");
        }

        public static string cL()
        {
            return Get("cL");
        }

        public static string cO()
        {
            return Get("cO");
        }

        public static string cS()
        {
            return Get("cS");
        }

        public static string ca()
        {
            return Get("ca");
        }

        public static string cb()
        {
            return Get("cb");
        }

        public static string cc()
        {
            return Get("cc");
        }

        public static string cd()
        {
            return Get("cd");
        }

        public static string cf()
        {
            return Get("cf");
        }

        public static string cj()
        {
            return Get("cj");
        }

        public static string ck()
        {
            return Get("ck");
        }

        public static string cl()
        {
            return Get("cl");
        }

        public static string d()
        {
            return Get("d");
        }

        public static string dA()
        {
            return Get("dA");
        }

        public static string dQ()
        {
            return Get("dQ");
        }

        public static string dc()
        {
            return Get("dc");
        }

        public static string dq()
        {
            return Get("dq");
        }

        public static string e()
        {
            return Get("e");
        }

        public static string er()
        {
            return Get("er");
        }

        public static string f()
        {
            return Get("f");
        }

        public static string fZ()
        {
            return Get("fZ");
        }

        public static string fz()
        {
            return Get("fz");
        }

        public static string g()
        {
            return Get("g");
        }

        public static string h()
        {
            return Get("h");
        }

        public static string i()
        {
            return Get("i");
        }

        public static string j()
        {
            return Get("j");
        }

        public static string k()
        {
            return Get("k");
        }

        public static string l()
        {
            return Get("l");
        }

        public static string m()
        {
            return Get("m");
        }

        public static string n()
        {
            return Get("n");
        }

        public static string o()
        {
            return Get("o");
        }

        public static string p()
        {
            return Get("p");
        }

        public static string q()
        {
            return Get("q");
        }

        public static string r()
        {
            return Get("r");
        }

        public static string s()
        {
            return Get("s");
        }

        public static string strBackupLocation
        {
            get { return Get("strBackupLocation"); }
        }

        public static string strCBHomePage
        {
            get { return Get("strCBHomePage"); }
        }

        public static string strCanNotSendEmailNotification
        {
            get { return Get("strCanNotSendEmailNotification"); }
        }

        public static string strCommandLine
        {
            get { return Get("strCommandLine"); }
        }

        public static string strCommandStatus
        {
            get { return Get("strCommandStatus"); }
        }

        public static string strCommandSuccess
        {
            get { return Get("strCommandSuccess"); }
        }

        public static string strDatabaseName
        {
            get { return Get("strDatabaseName"); }
        }

        public static string strDatabasesCopied
        {
            get { return Get("strDatabasesCopied"); }
        }

        public static string strDatabasesFailed
        {
            get { return Get("strDatabasesFailed"); }
        }

        public static string strEmail
        {
            get { return Get("strEmail"); }
        }

        public static string strExecutionTime
        {
            get { return Get("strExecutionTime"); }
        }

        public static string strFailed
        {
            get { return Get("strFailed"); }
        }

        public static string strFilesDeleted
        {
            get { return Get("strFilesDeleted"); }
        }

        public static string strNumberOfDatabasesScanned
        {
            get { return Get("strNumberOfDatabasesScanned"); }
        }

        public static string strPlan
        {
            get { return Get("strPlan"); }
        }

        public static string strPostCommandLine
        {
            get { return Get("strPostCommandLine"); }
        }

        public static string strPostCommandStatus
        {
            get { return Get("strPostCommandStatus"); }
        }

        public static string strProductVersion
        {
            get { return Get("strProductVersion"); }
        }

        public static string strRestoredDatabasesStatus
        {
            get { return Get("strRestoredDatabasesStatus"); }
        }

        public static string strS3Bucket
        {
            get { return Get("strS3Bucket"); }
        }

        public static string strTimestamp
        {
            get { return Get("strTimestamp"); }
        }

        public static string strTotalUploadedSize
        {
            get { return Get("strTotalUploadedSize"); }
        }

        public static string strUserName
        {
            get { return Get("strUserName"); }
        }

        public static string t()
        {
            return Get("t");
        }

        public static string u()
        {
            return Get("u");
        }

        public static string v()
        {
            return Get("v");
        }

        public static string w()
        {
            return Get("w");
        }

        public static string x()
        {
            return Get("x");
        }

        public static string y()
        {
            return Get("y");
        }

        public static string z()
        {
            return Get("z");
        }
    }
}
