/*
 * Runs the cloud side of a backup plan. A search session finds items, and each found item passes a
 * space check in CheckFileSizeLimit before it enters the UploadManager queue. The final status is
 * then worked out from the queue, the search, the hybrid worker and a lazily built error tracker.
 * Hybrid passes copy stored versions from the hybrid connection to the plan's actual connection
 * through a BackupFileUploader, which ThrottleUploader pauses and resumes by queue length. Import
 * runs read the import status before the upload in ProcessSnowballImport and write it afterwards
 * in FinishImport. Old versions are deleted last, and for connections that support multi-delete
 * the deletes are batched into groups of up to 1000 tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.Exchange;
using TorbeRo.Backup.Engine.Plan.GFS;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Status.Monitoring;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Backup.Engine.WebService;
using TorbeRo.Backup.Engine.WebService.MBS;
using TorbeRo.Base.Exceptions;
using TorbeRo.Base.HttpUtil;
using TorbeRo.Base.Schedule;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client;
using TorbeRo.Client.Chunks;
using TorbeRo.Client.Command;
using TorbeRo.Client.Options;
using TorbeRo.Client.SG.MBS;
using TorbeRo.S3Client.ImportExport;
using TorbeRo.S3Client.ImportExport.Data;
using Messages = LocalizedStrings.Messages;
using Resources = TorbeRo.Backup.Engine.Properties.Resources;

/// <summary>
/// Subclasses must create UploadManager before AllFilesUploaded, DeleteOldVersions,
/// StartHybridSearch or ThrottleUploader run, because those read it without a null check.
/// </summary>
internal abstract class CloudBackupEngine : BackupRunner2
{
	#region fields

	/// <summary>
	/// Receives every item that CheckFileSizeLimit sees, including items it marks Failed. Its
	/// processed items feed the error tracker and AllFilesUploaded, and its Error outranks every
	/// later check in ResolveFinalStatus.
	/// </summary>
	protected UploadQueue UploadManager;
	/// <summary>
	/// Set by CheckFileSizeLimit and never cleared here, so one oversized item makes the whole run
	/// resolve to Error with a space error.
	/// </summary>
	protected bool SizeLimitExceeded;
	protected readonly BaseBackupPlan CurrentBackupPlan;
	/// <summary>
	/// ResolveFinalStatus reads its MissingPaths and AccessErrorCount, and Dispose releases it.
	/// </summary>
	protected BackupSession FileSearch;
	/// <summary>
	/// Assigned by StartHybridSearch or RunHybridCopy. ResolveFinalStatus reads its IsLimitExceeded
	/// and MissingPaths, and BuildSpaceError reads it to choose the hybrid limit text.
	/// </summary>
	protected BackupFileUploader HybridWorker;
	/// <summary>
	/// Created only by ProcessSnowballImport, and only when an import applies to this run;
	/// otherwise it stays null.
	/// </summary>
	protected ImportBackupPlanInfo ImportInfo;
	/// <summary>
	/// Built on first use by EnsureErrorTracker; ResolveFinalStatus must call that method before
	/// reading this field.
	/// </summary>
	private EngineErrorTracker errorTracker;
	/// <summary>
	/// Set by ProcessSnowballImport when the data is to be written to an import device or disk.
	/// FinishImport uses it to decide whether to update the disk import status and write the
	/// signature file.
	/// </summary>
	protected bool ImportBackupToDisk;
	/// <summary>
	/// When true, FinishImport replaces the status description with the plan's import status text.
	/// </summary>
	protected bool ImportInProgress;
	/// <summary>
	/// Tasks of the batch being built for the next MultiDeleteItem. It is nulled after each flush
	/// and reallocated on the next call.
	/// </summary>
	private List<FileRestoreTask> pendingDeleteTasks;
	/// <summary>
	/// Holds the tasks of an item that would have pushed the pending batch past 1000. The next call
	/// moves them into a fresh pending batch.
	/// </summary>
	private List<FileRestoreTask> overflowDeleteTasks;
	/// <summary>
	/// Items matching pendingDeleteTasks, passed together with those tasks to the MultiDeleteItem.
	/// </summary>
	private List<BackupItem> pendingDeleteItems;
	/// <summary>
	/// Items matching overflowDeleteTasks.
	/// </summary>
	private List<BackupItem> overflowDeleteItems;
	/// <summary>
	/// Forces the current pending batch out on this call after an item has overflowed into the next
	/// batch.
	/// </summary>
	private bool flushPendingDeletes;
	/// <summary>
	/// Cached by GetBackupStore on its first call for GFS plans.
	/// </summary>
	private GfsArchiveStore archiveStore;
	private string gfsJobName;
	private bool isGfsJobSelected;
	/// <summary>
	/// The first multi-delete-capable connection that EnqueueOperations meets. Every
	/// MultiDeleteItem is built with it.
	/// </summary>
	private BaseConnection multiDeleteConnection;
	/// <summary>
	/// Serialises AddToDeleteQueue so that the pending and overflow lists change together.
	/// </summary>
	private readonly object deleteQueueLock = new object();

	public bool IsGfsJobSelected
	{
		get { return isGfsJobSelected; }
		set { isGfsJobSelected = value; }
	}

	/// <summary>
	/// Setting a name looks up the matching job at once. If no job has that name, GetGfsJob throws
	/// after the name has already been stored.
	/// </summary>
	public string GfsJobName
	{
		get { return gfsJobName; }
		set
		{
			gfsJobName = value;
			// Later uploads go to the selected GFS job's own connection rather than the plan's
			// default one.
			PlanConnection = GetGfsJob().GetActualConnection();
		}
	}

	#endregion

	/// <summary>
	/// The status object is created and saved as Running before any other step, so the run shows up
	/// as active from construction.
	/// </summary>
	protected CloudBackupEngine(BaseBackupPlan aPlan) : base(aPlan)
	{
		CurrentBackupPlan = aPlan;
		base.SetStatus(new CopyStatus(aPlan.ID));
		Status().SetEngineMode();
		Status().Save(ExecutionStatus.Running);
	}

	/// <summary>
	/// Fails an item whose size would push the plan past SpaceAvailable once earlier failed data is
	/// excluded. For example, with SpaceAvailable 100, DataSize 90, FailedDataSize 5 and an item of
	/// 20, the test is 100 &lt; 90 - 5 + 20 = 105, so the item fails.
	/// </summary>
	protected virtual void CheckFileSizeLimit(BackupItem item)
	{
		if (SpaceAvailable < Status().DataSize - Status().FailedDataSize + item.FileSize)
		{
			SizeLimitExceeded = true;

			item.OperationStatus = OperationStatus.Failed;
			string msg = Messages.FileSizeLimitExceeded();
			Logger.Error(msg, item.Name, SizeFormatter.Format(item.FileSize), SizeFormatter.Format(SpaceAvailable), SizeFormatter.Format(Status().DataSize));
			ErrorReporter.Report(new OperationReport(item, Resources.strMessageFileSizeLimitExceeded));
		}

		// Items are queued even when marked Failed, so they appear among the processed items that
		// the error tracker and AllFilesUploaded inspect.
		UploadManager.AddItem(item);
	}

	/// <summary>
	/// Builds a fresh settings object from the plan on each call, so callers such as the hybrid
	/// uploader factories can change it without touching the plan.
	/// </summary>
	protected internal BackupFileSettings CreateBackupOptions()
	{
		BackupFileSettings options = new BackupFileSettings();
		options.EncryptionKeySize = CurrentBackupPlan.EncryptionKeySize;
		options.EncryptionAlgorithm = CurrentBackupPlan.EncryptionAlgorithm;
		options.EncryptionPassword = CurrentBackupPlan.EncryptionPassword;
		options.UseCompression = CurrentBackupPlan.UseCompression;
		options.UseEncryption = CurrentBackupPlan.UseEncryption;
		options.StorageClass = CurrentBackupPlan.StorageClass;
		options.UseServerSideEncryption = CurrentBackupPlan.UseServerSideEncryption;
		options.SSEKMSKeyID = CurrentBackupPlan.SSEKMSKeyID;
		options.UseS3Acceleration = CurrentBackupPlan.UseS3Acceleration;
		options.ImportSettings = CurrentBackupPlan.ImportSettings;
		options.UseAzureArchive = CurrentBackupPlan.UseAzureArchive;
		options.UseAzureCool = CurrentBackupPlan.UseAzureCool;

		// Only plans implementing IFullSchedule carry the forced-full size conditions; for other
		// plans those settings keep their defaults.
		var fullSchedule = CurrentBackupPlan as IFullSchedule;
		if (fullSchedule != null)
		{
			options.ForceFullApplyDiffSizeCondition = fullSchedule.ForceFullApplyDiffSizeCondition;
			options.ForceFullDiffSizeCondition = fullSchedule.ForceFullDiffSizeCondition;
		}

		return options;
	}

	/// <summary>
	/// The engine and the session share the settings, Transfer, plan ID and cancel token. Every
	/// found item travels through enumerator_FileFound to CheckFileSizeLimit and then into
	/// UploadManager.
	/// </summary>
	protected internal BackupSession CreateSearch(IBackupFileSettings backupSettings, bool calculateCheckSum, PlanStatus localStatus = null)
	{
		BackupEngine localEngine = new BackupEngine(backupSettings, Transfer, Plan().ID, CancelToken);
		BackupSession localSearch = new BackupSession(backupSettings, Transfer, localEngine, Plan().ID, calculateCheckSum, CancelToken, localStatus, null);

		localSearch.AddItemFoundHandler(enumerator_FileFound);
		return localSearch;
	}

	/// <summary>
	/// Adds one rule to the base check: a restore-only connection stops the run before anything is
	/// uploaded, with the status saved as Error.
	/// </summary>
	protected override bool CheckLicenseAndAccount()
	{
		if (!base.CheckLicenseAndAccount())
		{
			return false;
		}

		BaseConnection connection = Plan().GetActualConnection();

		if (connection != null && connection.IsRestoreOnly)
		{
			Logger.Error(Messages.RestoreOnlyConnection());
			ExpectedError error = new ExpectedError(ErrorMessageFactory.RestoreOnlyConnection());
			Status().Error = error;
			Status().Save(ExecutionStatus.Error);
			return false;
		}

		return true;
	}

	/// <summary>
	/// StatusLock and the IsInterrupted test make repeated or concurrent calls do nothing after the
	/// first. A failure to stop the queue is logged and not rethrown, so the interrupt still counts
	/// as done.
	/// </summary>
	internal override void Interrupt(EngineInterruptedReason aReason)
	{
		lock (StatusLock)
		{
			if (IsInterrupted)
			{
				return;
			}

			base.Interrupt(aReason);

			if (UploadManager != null)
			{
				try
				{
					UploadManager.Stop();
					Logger.Info(Messages.UploadStopped());
				}
				catch (Exception e)
				{
					Logger.Error(Messages.UploadStopFailed(), e);
				}
			}
		}
	}

	/// <summary>
	/// Releases the search session and the queue before the base object; either may be null if the
	/// run never created it.
	/// </summary>
	public override void Dispose()
	{
		if (FileSearch != null)
		{
			FileSearch.Dispose();
		}

		if (UploadManager != null)
		{
			UploadManager.Dispose();
		}

		base.Dispose();
	}

	protected virtual EngineErrorTracker CreateErrorTracker()
	{
		return new EngineErrorTracker();
	}

	/// <summary>
	/// The first call replays every item the queue has already processed into the new tracker,
	/// using the current InterruptedReason. Later calls return the same tracker without replaying.
	/// If the replay throws, the tracker is kept with whatever it had counted so far.
	/// </summary>
	protected EngineErrorTracker EnsureErrorTracker()
	{
		if (errorTracker == null)
		{
			errorTracker = CreateErrorTracker();

			try
			{
				if (UploadManager != null)
				{
					foreach (BackupItem op in UploadManager.GetProcessedItems())
					{
						errorTracker.HandleOperationResult(op, InterruptedReason);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(Messages.ErrorCountersFailed(), ex);
			}
		}

		return errorTracker;
	}

	/// <summary>
	/// When a subclass returns true, transient I/O errors no longer fail the run in
	/// ResolveFinalStatus.
	/// </summary>
	protected virtual bool SkipsInUseFiles
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Checks run in a fixed order and the first match decides the result: manual stop, schedule
	/// interruption, upload queue error, space limit, hybrid space limit, missing paths, access
	/// errors, tracker counts, and finally the base class. aWriteStatus only controls logging, not
	/// the result.
	/// </summary>
	protected override ExecutionStatus ResolveFinalStatus(bool aWriteStatus, out BaseError aError)
	{
		if (InterruptedReason == EngineInterruptedReason.Manual)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.ManualStop());
			}

			aError = null;
			return ExecutionStatus.Canceled;
		}

		// Only an Interrupted schedule result ends the check here; any other result falls through,
		// and later branches or the base class set aError again.
		if (ResolveScheduleStatus(aWriteStatus, out aError) == ExecutionStatus.Interrupted)
		{
			return ExecutionStatus.Interrupted;
		}

		if (UploadManager != null && UploadManager.Error != null)
		{
			if (aWriteStatus)
			{
				Logger.Error(Messages.UploadFailed(), UploadManager.Error);
			}

			// A missing container or an invalid bucket name becomes a NoBucketError; every other
			// queue error is wrapped as a GeneralError carrying the exception message.
			if (UploadManager.Error is ContainerDoesNotExistException || UploadManager.Error is InvalidBucketNameException)
			{
				aError = new NoBucketError(UploadManager.Error.Message);
			}
			else
			{
				aError = new GeneralError(string.Format(ErrorMessageFactory.GenericErrorDetails(), UploadManager.Error.Message));
			}

			return ExecutionStatus.Error;
		}

		if (SizeLimitExceeded)
		{
			aError = BuildSpaceError(aWriteStatus, CurrentPlan.GetActualConnection(), IsLocalLimited, RestoreAvailableLocal);
			return ExecutionStatus.Error;
		}

		if (HybridWorker != null && HybridWorker.IsLimitExceeded)
		{
			aError = BuildSpaceError(aWriteStatus, CurrentPlan.GetActualHybridConnection(), IsHybridLimited, HybridRestoreAvailable);
			return ExecutionStatus.Error;
		}

		// When path-not-found errors are ignored, the branch logs and falls through to the
		// following checks instead of returning.
		if (HybridWorker != null && HybridWorker.MissingPaths.Count > 0)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.HybridPathNotExists());
			}

			if (!IgnoresPathNotFound())
			{
				aError = new PathNotExistsError(ErrorMessageFactory.PathNotExists(), HybridWorker.MissingPaths);
				return ExecutionStatus.Failed;
			}
		}

		if (FileSearch != null && FileSearch.MissingPaths.Count > 0)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.PathNotExists());
			}

			if (!IgnoresPathNotFound())
			{
				aError = new PathNotExistsError(ErrorMessageFactory.PathNotExists(), FileSearch.MissingPaths);
				return ExecutionStatus.Failed;
			}
		}

		if (FileSearch != null && FileSearch.AccessErrorCount > 0)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.FileAccessError());
			}

			aError = new GeneralError(ErrorMessageFactory.AccessErrorsOccurred());
			return ExecutionStatus.Failed;
		}

		// Populates errorTracker, because the field itself is read directly below.
		EnsureErrorTracker();

		if (errorTracker.FailedCount > 0)
		{
			string internalMessage = null;

			if (aWriteStatus)
			{
				Logger.Error(Messages.TargetErrorsFound(), errorTracker.FailedCount);
			}

			// For a NotAllChunksUploadedException entry met while internalMessage is still empty,
			// the generic message is used. Every other entry replaces the message with its own
			// label, so the error carries whichever entry the loop handles last.
			foreach (KeyValuePair<Type, NamedValue> error in errorTracker.ErrorsByType)
			{
				if (aWriteStatus)
				{
					Logger.Error(Messages.TargetErrorDetails(), error.Key.ToString(), error.Value.Label, error.Value.Label);
				}

				if (error.Key == typeof(NotAllChunksUploadedException) && string.IsNullOrEmpty(internalMessage))
				{
					internalMessage = ErrorMessageFactory.NotAllChunksUploaded();
				}
				else
				{
					internalMessage = error.Value.Label;
				}
			}

			// An empty message gives a null error object, but the status is still Error.
			aError = string.IsNullOrEmpty(internalMessage) ? null : new GeneralError(internalMessage);

			return ExecutionStatus.Error;
		}

		// Retried and skipped chunk counts both report the same not-all-chunks message, since only
		// the failed count carries per-type labels.
		if (errorTracker.RetriedCount > 0)
		{
			if (aWriteStatus)
			{
				Logger.Error(Messages.RetriedErrorsFound(), errorTracker.RetriedCount);
			}

			aError = new GeneralError(ErrorMessageFactory.NotAllChunksUploaded());

			return ExecutionStatus.Error;
		}

		if (errorTracker.SkippedCount > 0)
		{
			if (aWriteStatus)
			{
				Logger.Error(Messages.SkippedErrorsFound(), errorTracker.SkippedCount);
			}

			aError = new GeneralError(ErrorMessageFactory.NotAllChunksUploaded());

			return ExecutionStatus.Error;
		}

		// Tracker file-not-found errors follow the same ignore rule as the search's missing paths.
		if (errorTracker.FileNotFound)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.PathNotExists());
			}

			if (!IgnoresPathNotFound())
			{
				aError = new GeneralError(ErrorMessageFactory.PathNotExists());
				return ExecutionStatus.Failed;
			}
		}

		if (errorTracker.AccessDenied)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.FileAccessError());
			}

			aError = new GeneralError(ErrorMessageFactory.AccessErrorsOccurred());
			return ExecutionStatus.Failed;
		}

		// Disk-full errors give Error rather than Failed, unlike the access and path errors above.
		if (errorTracker.DiskFull)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.NotEnoughFreeSpace());
			}

			aError = new ExpectedError(Resources.strNotEnoughFreeSpace);
			return ExecutionStatus.Error;
		}

		// Transient I/O counts fail the run only for engines whose SkipsInUseFiles is false.
		if (errorTracker.TransientIoCount > 0 && !SkipsInUseFiles)
		{
			if (aWriteStatus)
			{
				Logger.Info(Messages.FileMoreSizeLimitFound(), errorTracker.TransientIoCount);
			}

			aError = new ExpectedError(string.Format(Messages.FileMoreSizeLimitError(), errorTracker.TransientIoCount));
			return ExecutionStatus.Error;
		}

		// Reached only when no cloud-specific condition matched; the base class decides the
		// remaining cases.
		return base.ResolveFinalStatus(aWriteStatus, out aError);
	}

	/// <summary>
	/// Only plans of type Plan carry the ignore flag, so every other plan type treats missing paths
	/// as failures.
	/// </summary>
	protected bool IgnoresPathNotFound()
	{
		bool useIgnoreErrorsOnPathNotFound = false;
		if (CurrentBackupPlan is Plan)
		{
			useIgnoreErrorsOnPathNotFound = ((Plan)CurrentBackupPlan).UseIgnoreErrorsOnPathNotFound;
		}
		return useIgnoreErrorsOnPathNotFound;
	}

	/// <summary>
	/// Chooses the message in three ways. Managed mode states the known limit. A limited license
	/// names the freeware or product limit using uploadedSizeLimitLocal. Otherwise the connection's
	/// cost threshold is used. The error text is logged whatever aWriteStatus says.
	/// </summary>
	protected BaseError BuildSpaceError(bool aWriteStatus, BaseConnection actualConnection, bool isLimited, long uploadedSizeLimitLocal)
	{
		if (aWriteStatus)
		{
			Logger.Info(Messages.UploadedSizeLimitReached());
		}

		string error;

		if (EnvironmentInfo.IsManagedMode())
		{
			string mbsLimitStr;

			// The hybrid limit is preferred when the hybrid worker is the one that ran out of
			// space and its limits are known.
			if (HybridWorker != null && HybridWorker.IsLimitExceeded && HybridLimits != null)
			{
				mbsLimitStr = SizeFormatter.Format(HybridLimits.SpaceLimit);
			}
			else if (Limits == null)
			{
				Logger.Error(Messages.SpaceLimitUnknown());
				mbsLimitStr = Messages.UnknownLimit();
			}
			else
			{
				mbsLimitStr = SizeFormatter.Format(Limits.SpaceLimit);
			}

			// For a total limit the returned error omits the figure, which appears only in the
			// optional log line.
			if (SpaceLimitType == SpaceLimitType.Total)
			{
				error = Messages.TotalLimitExceeded();
				if (aWriteStatus)
				{
					Logger.Info(Messages.TotalLimitInfo(), mbsLimitStr);
				}
			}
			else
			{
				error = string.Format(Resources.strQuotaLimitExceeded, mbsLimitStr);
			}

			Logger.Info(error);
			return new ExpectedError(error);
		}

		if (isLimited)
		{
			if (LicenseState<ProductLicense>.IsFreeware())
			{
				string connectionType;

				// The storage kind only affects the wording of the freeware message.
				if (actualConnection is FileSystemConnection)
				{
					connectionType = Resources.strLocalStorage;
				}
				else if (actualConnection is GlacierConnection)
				{
					connectionType = Resources.strGlacierStorage;
				}
				else
				{
					connectionType = Resources.strCloudStorage;
				}

				error = string.Format(Resources.strMessageFreewareSizeLimit, SizeFormatter.Format(uploadedSizeLimitLocal), connectionType);
			}
			else
			{
				error = string.Format(Resources.strMessageProductFileSizeLimitExceeded, SizeFormatter.Format(uploadedSizeLimitLocal));
			}

			Logger.Info(error);
			return new ExpectedError(error);
		}

		// Reached outside managed mode when no license limit applies, so the space failure is
		// reported against the connection's cost threshold.
		error = string.Format(Resources.ErrorMessages_CostThreshold, actualConnection.CostThreshold);
		Logger.Info(error);
		return new DataSizeLimitError(error);
	}

	public override PlanTypes GetPlanType
	{
		get
		{
			return PlanTypes.Windows;
		}
	}

	public override bool IsEnabled
	{
		get
		{
			return true;
		}
	}

	protected override bool HasDeduplication
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Usage is reported before the run only when a history tracker exists and error reporting is
	/// not suppressed.
	/// </summary>
	protected override void OnBeforeRun()
	{
		if (History != null && !ErrorPolicy.IsSuppressed())
		{
			ReportUsage();
		}
	}

	protected bool AllFilesUploaded()
	{
		bool allSucceeded = false;
		// True only for a run that was not interrupted, uploaded at least one file, and has every
		// processed item Succeed or Done. Zero uploads gives false.
		if (InterruptedReason == EngineInterruptedReason.None && Status().UploadedFileCount > 0)
		{
			allSucceeded = true;

			// The loop stops at the first processed item that is neither Succeed nor Done, which
			// makes the result false.
			foreach (BackupItem item in UploadManager.GetProcessedItems())
			{
				if (item.OperationStatus != OperationStatus.Succeed && item.OperationStatus != OperationStatus.Done)
				{
					allSucceeded = false;
					break;
				}
			}
		}

		return allSucceeded;
	}

	/// <summary>
	/// Acts only outside managed mode, with import enabled and import settings on the plan;
	/// otherwise it returns true and changes nothing. It returns false only when the stored status
	/// of a Snowball-type job is Canceled, and sets InterruptedReason first. The ref flags tell the
	/// caller whether to upload or search.
	/// </summary>
	protected bool ProcessSnowballImport(ref bool isSearch, ref bool isUpload)
	{
		if (!EnvironmentInfo.IsManagedMode() && EnvironmentInfo.IsImportEnabled() && CurrentBackupPlan.ImportSettings != null)
		{
			Logger.Info(Messages.SearchImportSettings());
			ImportInfo = new ImportBackupPlanInfo();
			ImportInfo.IsAWSUsed = true;
			ImportInfo.JobID = CurrentBackupPlan.ImportSettings.JobID;

			Logger.Debug(Messages.ImportSettingsJobType(), CurrentBackupPlan.ImportSettings.ImportType);

			if (CurrentBackupPlan.ImportSettings.ImportType == ImportExportType.Snowball
				|| CurrentBackupPlan.ImportSettings.ImportType == ImportExportType.SnowballEdge)
			{
				ImportJobProgressStatuses progressStatus = ImportJobProgressStatuses.NotStarted;
				ImportStatus status = SqliteDatabaseAccessor.BaseDatabaseUtil.GetImportStatus(CurrentBackupPlan.ImportSettings.JobID);
				// Statuses still counting as in progress (InUpload, Pending, Created) are reported
				// as Done. Any other status is converted by SizeFormatter.Convert.
				ImportBackupPlanStatuses uploadingStatus = ImportBackupPlanStatuses.Done;
				if (status != ImportStatus.InUpload &&
					status != ImportStatus.Pending &&
					status != ImportStatus.Created)
				{
					uploadingStatus = SizeFormatter.Convert(status);
				}
				ImportInfo.ImportBackupPlanStatus = uploadingStatus;

				if (status == ImportStatus.Canceled)
				{
					InterruptedReason = EngineInterruptedReason.ImportSnowballError;
					return false;
				}

				// A job that is new, pending or stopped is (re)started. The Snowball type asks the
				// connection to start the job. SnowballEdge instead points the plan connection at
				// the device: path-style requests, no SSL, encoded multipart upload IDs and
				// signature version 4.
				if (status == ImportStatus.Created ||
					status == ImportStatus.Pending ||
					status == ImportStatus.Stopped)
				{
					if (CurrentBackupPlan.ImportSettings.ImportType == ImportExportType.Snowball)
					{
						Logger.Info(Messages.StartingSnowballing());
						((S3Connection)Plan().GetActualConnection()).SnowballStart(CurrentBackupPlan.ImportSettings, CancelToken);
					}
					else
					{
						Logger.Info(Messages.ConnectingSnowballDevice());
						S3CommonConnection deviceConnection = (S3CommonConnection)PlanConnection;
						deviceConnection.ServicePoint = CurrentBackupPlan.ImportSettings.ServicePoint;
						deviceConnection.UseSSL = false;
						S3Settings settings = PlanConnection.GetSettings() as S3Settings;
						settings.IsSnowball = true;
						settings.RequestStyle = RequestStyle.Path;
						settings.EncodeMultipartUploadIDs = true;
						settings.SignatureVersion = 4;
					}

					isUpload = true;
					ImportBackupToDisk = true;
					progressStatus = ImportJobProgressStatuses.InProgress;
				}
				else if (status == ImportStatus.InUpload)
				{
					Logger.Info(Messages.ResumeSnowballing());
					isSearch = true;
					progressStatus = ImportJobProgressStatuses.InProgress;
				}

				ImportInfo.ImportJobProgressStatus = progressStatus;
			}
			else
			{
				// Other import types read the job state from the database and, when it is
				// Completed, ask the storage service for progress.
				ImportStatus diskStatus = SqliteDatabaseAccessor.BaseDatabaseUtil.GetImportStatus(CurrentBackupPlan.ImportSettings.JobID);
				ImportInfo.ImportBackupPlanStatus = SizeFormatter.Convert(diskStatus);

				if (diskStatus == ImportStatus.Completed)
				{
					GetStatusResult jobStatus = ((S3Connection)Plan().GetActualConnection()).GetImportJobStatus(CurrentBackupPlan.ImportSettings.JobID);
					ImportInfo.JobCreationDate = jobStatus.CreationDate;
					ImportInfo.ImportDeviceLocationStatus = SizeFormatter.Convert(jobStatus.LocationCode);
					ImportInfo.ImportJobProgressStatus = SizeFormatter.Convert(jobStatus.ProgressCode);
					Logger.Debug(Messages.ImportJobLocation(), jobStatus.LocationMessage);
					Logger.Debug(Messages.ImportJobProgress(), jobStatus.ProgressMessage);

					if (!string.IsNullOrEmpty(jobStatus.WarningMessage))
					{
						Logger.Info(Messages.ImportJobWarning(), jobStatus.WarningMessage);
					}

					// A finished or expired job removes the import record and marks it
					// ManuallyCompleted, so later runs skip the import path. Any other progress
					// code only flags the import as still in progress.
					if (jobStatus.ProgressCode == JobProgressStatus.Completed || jobStatus.ProgressCode == JobProgressStatus.Expired)
					{
						Logger.Info(Messages.ImportJobFinished());
						if (jobStatus.ProgressCode == JobProgressStatus.Expired)
						{
							Logger.Warning(Messages.ImportJobExpired());
						}

						SqliteDatabaseAccessor.BaseDatabaseUtil.DeleteImport(CurrentBackupPlan.ImportSettings.JobID);
						SqliteDatabaseAccessor.BaseDatabaseUtil.UpdateImportStatus(CurrentBackupPlan.ImportSettings.JobID, ImportStatus.ManuallyCompleted);
					}
					else
					{
						ImportInProgress = true;
					}
				}
				else if (diskStatus == ImportStatus.Canceled || diskStatus == ImportStatus.Stopped)
				{
					ImportBackupToDisk = true;
					ImportInProgress = true;
					isUpload = true;
				}
			}

			// Copied last so that ImportInfo reflects the flag as set by whichever branch ran.
			ImportInfo.ImportBackupToDisk = ImportBackupToDisk;
			Logger.Info(Messages.ImportInformationRetrieved());
		}

		return true;
	}

	/// <summary>
	/// Assumes History is a PlanTracker; the cast throws otherwise.
	/// </summary>
	public void UpdateTrackerPlan()
	{
		((PlanTracker)History).UpdatePlan(CurrentBackupPlan);
	}

	/// <summary>
	/// Sets the stored import status from this run's counters. For example, 10 uploaded and 2
	/// failed gives Stopped plus ImportError; 10 uploaded, 0 failed and no error gives Completed; 0
	/// uploaded gives ImportError. Any earlier interruption is turned into ImportError.
	/// </summary>
	public void FinishImport()
	{
		Logger.Info(Messages.StopImportJobs());

		if (EnvironmentInfo.IsImportEnabled() && CurrentBackupPlan.ImportSettings != null)
		{
			if (CurrentBackupPlan.ImportSettings.ImportType == ImportExportType.Snowball ||
				CurrentBackupPlan.ImportSettings.ImportType == ImportExportType.SnowballEdge)
			{
				ImportStatus status = SqliteDatabaseAccessor.BaseDatabaseUtil.GetImportStatus(CurrentBackupPlan.ImportSettings.JobID);

				if (status == ImportStatus.Created ||
					status == ImportStatus.Pending ||
					status == ImportStatus.Stopped)
				{
					// The log line records the counters and the reason before the decision below
					// changes InterruptedReason.
					Logger.Info(Messages.ImportJobStopProgress(),
						Status().UploadedFileCount,
						Status().FailedFileCount,
						Status().FileCount,
						status,
						InterruptedReason,
						Status().Error == null ? Messages.EmptyText() : Status().Error.Message);

					if (CurrentBackupPlan.ImportSettings.ImportType == ImportExportType.Snowball)
					{
						((S3Connection)Plan().GetActualConnection()).SnowballStop(CancelToken);
					}

					if (InterruptedReason == EngineInterruptedReason.None)
					{
						if (Status().UploadedFileCount > 0 && Status().FailedFileCount > 0)
						{
							SqliteDatabaseAccessor.BaseDatabaseUtil.UpdateImportStatus(CurrentBackupPlan.ImportSettings.JobID, ImportStatus.Stopped);
							InterruptedReason = EngineInterruptedReason.ImportError;
						}
						else if (Status().UploadedFileCount > 0 && Status().Error == null)
						{
							SqliteDatabaseAccessor.BaseDatabaseUtil.UpdateImportStatus(CurrentBackupPlan.ImportSettings.JobID, ImportStatus.Completed);
						}
						else
						{
							InterruptedReason = EngineInterruptedReason.ImportError;
						}
					}
					else
					{
						Logger.Debug(Messages.CompletedWithReason(), InterruptedReason);
						InterruptedReason = EngineInterruptedReason.ImportError;
					}
				}
				else if (status == ImportStatus.InUpload)
				{
					if (Status().FailedFileCount > 0)
					{
						Logger.Debug(Messages.UploadedWithFailedFiles(), Status().FailedFileCount);
					}
					else if (Status().UploadedFileCount > 0)
					{
						SqliteDatabaseAccessor.BaseDatabaseUtil.UpdateImportStatus(CurrentBackupPlan.ImportSettings.JobID, ImportStatus.ManuallyCompleted);
						SqliteDatabaseAccessor.BaseDatabaseUtil.DeleteImport(CurrentBackupPlan.ImportSettings.JobID);
						CurrentBackupPlan.ImportSettings = null;
					}
				}
			}
			else if (ImportBackupToDisk)
			{
				if (InterruptedReason == EngineInterruptedReason.None)
				{
					if (Status().UploadedFileCount > 0 && Status().FailedFileCount > 0)
					{
						SqliteDatabaseAccessor.BaseDatabaseUtil.UpdateImportStatus(CurrentBackupPlan.ImportSettings.JobID, ImportStatus.Stopped);
						InterruptedReason = EngineInterruptedReason.ImportError;
					}
					else if (Status().UploadedFileCount > 0)
					{
						SqliteDatabaseAccessor.BaseDatabaseUtil.UpdateImportStatus(CurrentBackupPlan.ImportSettings.JobID, ImportStatus.Completed);
					}
					else
					{
						InterruptedReason = EngineInterruptedReason.ImportError;
					}
				}

				// After any upload, the job's signature contents are fetched and written without a
				// BOM next to the data on the device path.
				if (Status().UploadedFileCount > 0)
				{
					Logger.Info(Messages.ReadImportJobStatus());
					GetStatusResult result = ((S3Connection)PlanConnection).GetImportJobStatus(CurrentBackupPlan.ImportSettings.JobID);
					string signatureFile = BackupPathHelper.Combine(CurrentBackupPlan.ImportSettings.DevicePath, Messages.SignatureFileName());
					DiskFileManager.WriteWithoutBom(signatureFile, result.SignatureFileContents);
				}
			}

			if (ImportInProgress)
			{
				Logger.Debug(Messages.UpdateDescription());
				Status().Description = CurrentBackupPlan.GetImportStatusDescription();
			}
		}

		Logger.Info(Messages.FinishOfImport());
	}

	/// <summary>
	/// Requires a stored run for the import job and throws when the run ID is 0. It lists the
	/// bucket prefix once, queues one copy command per export version between the renamed name and
	/// the version's cloud path, then waits for the command queue to drain.
	/// </summary>
	public void UploadHistoryVersions()
	{
		Status().Save(ExecutionStatus.Running);

		int exportJobID = SqliteDatabaseAccessor.BaseDatabaseUtil.GetRunId(CurrentBackupPlan.ImportSettings.JobID);

		if (exportJobID == 0)
		{
			throw new Exception(Messages.ExportJobNotFound());
		}

		long jobCreationTime = SqliteDatabaseAccessor.BaseDatabaseUtil.GetCreationTime(exportJobID);
		BaseConnection actualConnection = Plan().GetActualConnection();
		HistoryDatabase destDbUtil = SqliteDatabaseAccessor.GetDatabaseUtil(actualConnection, false);

		S3Connection sourceConnection = (S3Connection)Plan().GetActualConnection();

		string oldPrefix = Messages.SnowballOldPrefix();
		string newPrefix = Messages.SnowballNewPrefix();

		sourceConnection.ForceSharing = true;

		StorageClient client = StorageClientFactory.Create(sourceConnection.GetServer());
		ListingResult listing = null;

		CancellationState listingCancel = null;

		// Links the two tokens both ways, so cancelling either the listing or the run stops the
		// other.
		if (CancelToken != null)
		{
			listingCancel = new CancelableHandle();
			listingCancel.WasCancelled += (sender, args) => CancelToken.Cancel();
			CancelToken.WasCancelled += (sender, args) => listingCancel.Cancel();
		}

		// One recursive listing up front is reused for every lookup below.
		listing = client.ListFiles(actualConnection.Bucket, actualConnection.BackupPrefix, Messages.EmptyText(), (ListingFilter)null, new ListingOptions(null, SearchType.Recursive), listingCancel);

		CommandQueue runningCommands = new CommandQueue();
		runningCommands.SetJobTimestamp(jobCreationTime);

		runningCommands.SetProgressCallback(SnowballRenaming_UpdateUi);

		foreach (FileVersion version in destDbUtil.GetExportVersions(exportJobID))
		{
			if (CancelToken != null && CancelToken.Cancelled)
			{
				Logger.Debug(Messages.UserCancelsSnowballRename());
				return;
			}

			// Block-level-2 data files are copied only if the renamed name exists in the listing.
			// Their size comes from the listing, because the version row describes the manifest
			// rather than the data file.
			if (version.IsBlockLevel2)
			{
				StoredFile blockLevel2File = actualConnection.GetBlockLevel2File(version, BaseConnection.ProcessDeleteFlags.ProcessTargetOnly);
				if (blockLevel2File != null)
				{
					string blockFilePath = blockLevel2File.CloudPath;
					if (TryRemoveBucketPrefix(ref blockFilePath, sourceConnection.Bucket))
					{
						string destBlockFileName = UpdateSnowballFileName(blockFilePath, oldPrefix, newPrefix);
						ListingEntry listedEntry = null;
						if (listing != null)
						{
							listedEntry = listing.Items[destBlockFileName];
						}

						if (listedEntry == null)
						{
							Logger.Debug(Messages.NotSnowballed(), destBlockFileName, blockFilePath);
						}
						else
						{
							FileVersion dummyVersion = new FileVersion(null, DateTime.Now, listedEntry.Size);

							SnowballRenameFile(client, sourceConnection, destBlockFileName, blockFilePath, dummyVersion, runningCommands);
						}
					}
				}
			}

			// Rebuilds the path info from the version row so that GetCloudPath yields that
			// version's cloud path.
			var file = new VersionPathInfo(version.HistoryPath);
			file.ModifyDateUTC = version.ModifyDateUTC;
			file.IsUseFileNameIV = version.FileNameIV != null;
			file.FileNameIV = version.FileNameIV;
			// Differential versions take their path details from the parent's date, while full
			// versions carry type, stored path and MD5.
			if (version.IsDifferential)
			{
				file.DifferentialParentModifyDateUTC = version.DifferentialParent.ModifyDateUTC;
				file.PackMode = UploadOptions.Differential;
			}
			else
			{
				file.IsSimple = version.isSimple;
				file.FileType = version.FileType;
				file.DatabaseCloudPath = version.CloudPath;
				file.MD5 = version.MD5;
			}

			if (version.BlockLevelRevision.HasValue)
			{
				file.BlockLevelRevision = version.BlockLevelRevision.Value;
				file.PackMode = UploadOptions.BlockLevel;
			}

			string cloudPath = actualConnection.GetCloudPath(file).GetFullPath();

			// Versions whose path does not contain the bucket name are skipped without a copy.
			if (TryRemoveBucketPrefix(ref cloudPath, sourceConnection.Bucket))
			{
				string destFileName = UpdateSnowballFileName(cloudPath, oldPrefix, newPrefix);

				// A block-level-2 manifest missing from the listing skips the whole version; a
				// manifest that is found gets the listed size before the copy.
				if (version.IsBlockLevel2)
				{
					ListingEntry manifestEntry = listing.Items[destFileName];
					if (manifestEntry == null)
					{
						Logger.Debug(Messages.SnowballManifestNotFound(), destFileName);
						continue;
					}
					version.CompressedSize = manifestEntry.Size;
				}
				SnowballRenameFile(client, sourceConnection, destFileName, cloudPath, version, runningCommands);
			}
		}

		// Polls every 500 ms. Cancelling stops the wait but not commands already queued.
		while (runningCommands.IsWorking)
		{
			if (CancelToken != null && CancelToken.Cancelled)
			{
				Logger.Debug(Messages.UserCancelsSnowballRename());
				break;
			}
			Thread.Sleep(500);
		}

		Status().Description = Messages.EmptyText();
	}

	/// <summary>
	/// Cuts everything up to and including the first occurrence of the bucket name and the one
	/// character after it. For example, "bucket/a/b" with bucket "bucket" gives index 0, then
	/// Substring(7) leaves "a/b". It returns false and leaves the string unchanged if the name is
	/// absent.
	/// </summary>
	bool TryRemoveBucketPrefix(ref string candidate, string bucket)
	{
		int index = candidate.IndexOf(bucket);
		if (index == -1)
		{
			return false;
		}

		candidate = candidate.Substring(index + bucket.Length + 1);

		return true;
	}

	/// <summary>
	/// The default folder text is always replaced with oldPrefix; the space folder is replaced with
	/// newPrefix only when the engine setting allows it.
	/// </summary>
	string UpdateSnowballFileName(string path, string oldPrefix, string newPrefix)
	{
		string result = path.Replace(Messages.DefaultFolder(), oldPrefix);
		if (EngineSettings.Instance.UseSpaceReplacementForSnowball)
		{
			result = result.Replace(Messages.SpaceFolder(), newPrefix);
		}

		return result;
	}

	/// <summary>
	/// Wraps each file in its own one-element command list, so the queue tracks every file as a
	/// separate operation.
	/// </summary>
	void SnowballRenameFile(StorageClient client, S3Connection sourceConnection, string destFileName, string sourceFileName, FileVersion version, CommandQueue runningCommands)
	{
		Logger.Debug(Messages.SnowballRenamedFile(), destFileName, sourceFileName);

		CommandArgs copyArgs = new CommandArgs(null, CommandType.Copy, null);
		SnowballCopyCommand command = new SnowballCopyCommand(client, sourceConnection, sourceConnection.Bucket, destFileName, sourceFileName, version, Plan().ID, CancelToken);
		command.SetEventArgs(copyArgs);

		List<QueuedCommand> objects = new List<QueuedCommand>();
		objects.Add(command);

		runningCommands.AddCommands(objects);
	}

	/// <summary>
	/// Copies the queue's counters into the plan status and saves it as Processing; a null progress
	/// object is ignored.
	/// </summary>
	void SnowballRenaming_UpdateUi(QueueProgress status)
	{
		if (status != null)
		{
			Logger.Debug(Messages.UpdateSnowballStatus(), Status().Progress, status.LastOperation);

			// The calculated progress is truncated to an int.
			Status().Progress = (int)status.ProgressCalculated;
			Status().UploadedFileCount = status.SucceededCount;
			Status().FileCount = (int)status.TotalCount;
			Status().LastFile = status.LastOperation;
			Status().FailedFileCount = status.FailedCount;

			Status().Description = Resources.strSnowballRenamingFiles;

			Status().Save(ExecutionStatus.Processing);
		}
	}

	/// <summary>
	/// Order matters: counters are reset, bandwidth settings are saved, the destination is
	/// prepared, and the copy worker is created and fed the failed list. Then SearchFinished is
	/// set, operations are populated, and the method waits before Finish. The finally block adjusts
	/// the stored maximum connection count whether or not the copy succeeded.
	/// </summary>
	protected void StartHybridSearch(Plan aPlan, List<int> aHybridFailedList, HybridRequest aHybridRequest)
	{
		try
		{
			Logger.Debug(Messages.StartHybridCopyJob());

			Logger.Trace(Messages.SearchHybridCounters(), aHybridFailedList.Count,
				aHybridRequest.Commands.GetDeleted().Count, aHybridRequest.Commands.GetFadedDelete().Count);

			if (CancelToken != null && CancelToken.Cancelled)
			{
				return;
			}

			BaseConnection sourceConnection = Plan().GetActualHybridConnection();

			if (sourceConnection == null)
			{
				throw new Exception(string.Format(Messages.ConnectionNotFound(), CurrentBackupPlan.ConnectionID));
			}

			sourceConnection.SetCloudOptions();

			Status().ClearCurrentCounters();
			Status().ClearTotalCounters();
			Status().Progress = 0;

			UploadManager.Reset();

			BandwidthPlanSettings bandSettingsMonitoring = new BandwidthPlanSettings()
			{
				PlanId = Plan().ID.ToString(),
				PlanConnectionType = PlanConnectionType.MBSStoragePlan,
			};

			BandwidthMonitor.SavePlanSettings(bandSettingsMonitoring);

			BaseConnection destConnection = Plan().GetActualConnection();

			if (destConnection == null)
			{
				throw new Exception(string.Format(Messages.HybridConnectionNotFound(), CurrentBackupPlan.HybridID));
			}

			StorageServer destServer = destConnection.GetServer();

			// Switches off file containers on the destination client and sets
			// DoNotDecompressDecrypt on the shared options instance, so stored bytes are copied as
			// they are; neither is reset here.
			destServer.Client.SupportsCbFileContainers = false;

			AdvancedOptions.Instance.DoNotDecompressDecrypt = true;

			HistoryDatabase util = SqliteDatabaseAccessor.GetDatabaseUtil(destConnection, false);

			HybridWorker = CreateHybridCopyUploader(sourceConnection, destConnection);
			HybridWorker.SetSpaceLimit(HybridSpaceAvailable);
			HybridWorker.AddItemFoundHandler(hybridWorker_FileFound);
			// Each processed item re-checks the queue length so the worker pauses or resumes as
			// the queue fills and drains.
			UploadManager.AddItemProcessedHandler((sender, e) => ThrottleUploader(HybridWorker));

			((HybridCopyUploader)HybridWorker).StartFailed(aHybridFailedList);

			// SearchFinished is set before PopulateOperations so the queue knows no more items
			// will arrive.
			Status().SearchFinished = true;
			UploadManager.PopulateOperations();

			Logger.Debug(Messages.CompletedFileEnumeration());

			UploadManager.Wait();

			Thread.Sleep(1000);

			((HybridUploader)HybridWorker).Finish(Plan(), 0, null, ((HybridCopyUploader)HybridWorker).DeletedEvents, ((HybridCopyUploader)HybridWorker).IgnoredVersions, util, aHybridRequest);
		}
		finally
		{
			Logger.Debug(Messages.EnumerationCanceled(), CancelToken != null ? CancelToken.Cancelled : false);

			// Syncs History's maximum connection count with the value for the transfer connection,
			// writing it only when it differs.
			int maxConnections = History.GetMaxConnection(Transfer.GetConnection());

			Logger.Trace(Messages.SegmentSizeLimit(), History.MaxConnectionNumber, maxConnections);

			if (maxConnections != History.MaxConnectionNumber)
			{
				History.SetMaxConnectionNumber(maxConnections);
			}
		}
	}

	/// <summary>
	/// Copies the latest backup run from the hybrid source to the destination. The run's versions
	/// are collapsed into one item per cloud path. For Exchange plans, groups are built for
	/// deletion and update. Items are then uploaded and Finish is called with the run, the groups,
	/// the deleted items and the ignored versions.
	/// </summary>
	protected void RunHybridCopy()
	{
		try
		{
			try
			{
				BaseConnection sourceConnection = Plan().GetActualHybridConnection();

				if (sourceConnection == null)
				{
					throw new Exception(string.Format(Messages.ConnectionNotFound(), CurrentBackupPlan.ConnectionID));
				}

				sourceConnection.SetCloudOptions();

				Status().ClearCurrentCounters();
				Status().ClearTotalCounters();
				Status().Progress = 0;

				// A copy pass that starts before the backup made a manager gets a new one below.
				if (UploadManager != null)
				{
					UploadManager.Reset();
				}

				BandwidthPlanSettings bandSettingsMonitoring = new BandwidthPlanSettings()
				{
					PlanId = Plan().ID.ToString(),
					PlanConnectionType = PlanConnectionType.MBSStoragePlan,
				};

				BandwidthMonitor.SavePlanSettings(bandSettingsMonitoring);

				// Throws when no run is stored for the plan; the finally block still runs.
				int planRun = SqliteDatabaseAccessor.BaseDatabaseUtil.GetRunId(CurrentBackupPlan.ID.ToString());

				if (planRun == 0)
				{
					throw new Exception(string.Format(Messages.BackupRunNotFound(), CurrentBackupPlan.ID));
				}

				// The plan's import status is marked InDownload before any versions are read.
				SqliteDatabaseAccessor.BaseDatabaseUtil.UpdateImportStatus(CurrentBackupPlan.ID.ToString(), ImportStatus.InDownload);

				BaseConnection destConnection = Plan().GetActualConnection();

				if (destConnection == null)
				{
					throw new Exception(string.Format(Messages.HybridConnectionNotFound(), CurrentBackupPlan.HybridID));
				}

				StorageServer destServer = destConnection.GetServer();

				destServer.Client.SupportsCbFileContainers = false;

				AdvancedOptions.Instance.DoNotDecompressDecrypt = true;

				HistoryDatabase util = SqliteDatabaseAccessor.GetDatabaseUtil(destConnection, false);

				PlanItems items = new PlanItems();
				Dictionary<string, PlanItemHybrid> files = new Dictionary<string, PlanItemHybrid>();

				int destConnectionID = util.GetConnectionId(destConnection);
				int sourceConnectionID = util.GetConnectionId(sourceConnection);

				string encryptionPassword = Plan().EncryptionPassword;

				var logs = new List<FileVersion>();
				foreach (FileVersion tempVersion in util.GetVersions(planRun, destConnectionID, sourceConnectionID))
				{
					if (CancelToken != null && CancelToken.Cancelled)
					{
						Logger.Debug(Messages.StopPreparation());
						return;
					}

					FileVersion diffParent = null;

					if (tempVersion.IsDifferential)
					{
						diffParent = util.GetVersion(tempVersion.DBDifferentialParentID);
					}

					var options = new VersionPathInfo(tempVersion, encryptionPassword, diffParent);

					string cloudPath = destConnection.GetCloudPath(options).GetFullPath();

					// Differential paths are cut back before the data file name, and block-level-2
					// paths before the manifest path. Every version of one file therefore shares
					// one key in files.
					if (tempVersion.IsDifferential)
					{
						cloudPath = cloudPath.Substring(0, cloudPath.LastIndexOf(BaseConnection.DifferentialDataFileName, StringComparison.OrdinalIgnoreCase));
					}
					else if (tempVersion.IsBlockLevel2)
					{
						string blockLevelPath = string.Format(Messages.BlockLevelManifestPath(), tempVersion.BlockLevelRevision);
						cloudPath = cloudPath.Substring(0, cloudPath.LastIndexOf(blockLevelPath, StringComparison.OrdinalIgnoreCase));
					}

					string addPath = Messages.EmptyText();

					// A path ending in a backslash gets the separator appended after normalising.
					if (cloudPath[cloudPath.Length - 1] == '\\')
					{
						addPath = Messages.PathSeparator();
					}

					cloudPath = PathNormalizer.Unify(cloudPath) + addPath;

					long size = 0L;
					long originalSize = 0L;

					if (tempVersion.OriginalSize != null)
					{
						originalSize = (long)tempVersion.OriginalSize;
					}
					size = tempVersion.CompressedSize;

					Logger.Info(Messages.VersionParameters(), tempVersion.HistoryPath, cloudPath, options.Name, tempVersion.IsBroken, tempVersion.Broken);

					// Versions marked IgnoredBad are not copied; they go to logs and are passed to
					// Finish.
					if (tempVersion.Broken == BrokenType.IgnoredBad)
					{
						logs.Add(tempVersion);
						continue;
					}

					// A second version for the same key changes the entry as follows. An intact
					// entry with a new broken version takes the new version's fields but keeps the
					// old IdFileVersion and the larger size. A broken entry keeps itself against
					// an intact newcomer. Any other pair removes the key, so for example a third
					// version would start a fresh entry.
					if (files.ContainsKey(cloudPath))
					{
						PlanItemHybrid existentItem = files[cloudPath];

						Logger.Info(Messages.FileVersionAlreadyTaken(), cloudPath, tempVersion.HistoryPath, tempVersion.IsBroken, tempVersion.ModifyDateUTC, existentItem.IsBroken, existentItem.ModifiedDateTimeUTC);
						if (!existentItem.IsBroken && tempVersion.IsBroken)
						{
							PlanItemHybrid item = files[cloudPath];
							item.HistoryPath = tempVersion.HistoryPath;
							item.IdFileVersionHybrid = tempVersion.DBId;
							item.IdFileVersion = existentItem.IdFileVersion;
							if (item.FileSize < size)
							{
								item.FileSize = size;
							}

							item.OriginalSize = originalSize;
							item.ModifiedDateTimeUTC = tempVersion.ModifyDateUTC;
							item.IsBroken = tempVersion.IsBroken;
							item.Parameters = options;
							item.DifferentialPageSize = tempVersion.DifferentialPageSize;
							item.DBDifferentialParentID = tempVersion.DBDifferentialParentID;
						}
						else if (existentItem.IsBroken && !tempVersion.IsBroken)
						{
							Logger.Debug(Messages.TakeNonBrokenFile(), cloudPath);
						}
						else
						{
							Logger.Debug(Messages.SkippedVersion(), tempVersion.HistoryPath);
							files.Remove(cloudPath);
						}
					}
					else
					{
						files.Add(cloudPath, new PlanItemHybrid(cloudPath) { HistoryPath = tempVersion.HistoryPath, IdFileVersion = tempVersion.DBId, FileSize = size, OriginalSize = originalSize, ModifiedDateTimeUTC = tempVersion.ModifyDateUTC, IsBroken = tempVersion.IsBroken, Parameters = options, DBDifferentialParentID = tempVersion.DBDifferentialParentID, DifferentialPageSize = tempVersion.DifferentialPageSize, Plan = Plan(), Entropy = tempVersion.Entropy, IsRansomwareEncrypted = tempVersion.IsRansomwareEncrypted });
					}
				}

				// With no copyable or ignored versions there is nothing to do; the finally block
				// still runs.
				if (files.Count == 0 && logs.Count == 0)
				{
					Logger.Debug(Messages.BackupRunNotFoundInfo(), sourceConnection.BackupPath);
					return;
				}

				List<Dictionary<string, PlanItemHybrid>> fileSets = new List<Dictionary<string, PlanItemHybrid>>();

				// For Exchange plans, each block-level item is taken in date order. Every unused
				// item under its base folder, modified at or before it, is collected newest first
				// into a delete set and marked IsUse. Each remaining unused item that is not a
				// differential signature then gets its own update set, in date order.
				if (Plan() is BackupExchangePlan)
				{
					List<PlanItemHybrid> deletedFiles = files.Values.Where(x => x.Parameters.PackMode == UploadOptions.BlockLevel).OrderBy(x => x.ModifiedDateTimeUTC).ToList();
					List<PlanItemHybrid> updatedFiles;

					for (int i = 0; i < deletedFiles.Count; i++)
					{
						PlanItemHybrid deletedFile = deletedFiles[i];

						string fileName = Path.GetFileName(deletedFile.HistoryPath);

						// Three patterns find the folder that holds the file: a folder separator
						// before the name, the attachment folder before the name, or a folder
						// named after the file without its extension. Only the last one marks an
						// attachment path.
						int j = deletedFile.HistoryPath.IndexOf(Messages.FolderSeparator() + fileName);

						if (j == -1)
						{
							j = deletedFile.HistoryPath.IndexOf(Messages.AttachmentFolder() + fileName);
						}

						string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(deletedFile.HistoryPath);
						bool isAttachmentpath = false;
						if (j == -1)
						{
							j = deletedFile.HistoryPath.IndexOf(Messages.PathSeparator() + fileNameWithoutExtension + Messages.PathSeparator() + fileName);
							if (j > -1)
							{
								isAttachmentpath = true;
							}
						}

						// A history path matching none of the patterns stops the copy with an
						// exception.
						if (j == -1)
						{
							Logger.Error(Messages.HistoryPathDoesntMatchPattern(), deletedFile.HistoryPath);
							throw new Exception(Messages.InvalidMailPath());
						}

						string absoluteSourcePath = deletedFile.HistoryPath.Substring(0, j);

						Dictionary<string, PlanItemHybrid> fileSetForDelete = new Dictionary<string, PlanItemHybrid>();

						List<PlanItemHybrid> deletorList = null;

						if (isAttachmentpath)
						{
							// Attachment items collect both the per-message folder and the
							// attachment folder under the base path.
							deletorList = files.Values.Where(a => a.ModifiedDateTimeUTC <= deletedFile.ModifiedDateTimeUTC
								&& (a.HistoryPath.IndexOf(absoluteSourcePath + Messages.PathSeparator() + fileNameWithoutExtension + Messages.PathSeparator()) > -1
									|| a.HistoryPath.IndexOf(absoluteSourcePath + Messages.AttachmentFolder()) > -1)
								&& !a.IsUse).OrderByDescending(a => a.ModifiedDateTimeUTC).ToList();

							Logger.Debug(Messages.NativeMailMessage(), deletorList.Count, deletedFile.HistoryPath);
						}
						else
						{
							deletorList = files.Values.Where(a => a.ModifiedDateTimeUTC <= deletedFile.ModifiedDateTimeUTC && a.HistoryPath.IndexOf(absoluteSourcePath) > -1 && !a.IsUse).OrderByDescending(a => a.ModifiedDateTimeUTC).ToList();
						}

						for (var j2 = 0; j2 < deletorList.Count; j2++)
						{
							// Within one set, the first item for a history path wins; IsUse keeps
							// later sets from taking it again.
							if (!fileSetForDelete.ContainsKey(deletorList[j2].HistoryPath))
							{
								fileSetForDelete.Add(deletorList[j2].HistoryPath, deletorList[j2]);
								deletorList[j2].IsUse = true;
							}
						}

						fileSets.Add(fileSetForDelete);
						Logger.Debug(Messages.CreationOfSetForDelete(), deletedFile.HistoryPath, fileSetForDelete.Count);
					}

					updatedFiles = files.Values.Where(a => !a.IsUse && a.Parameters.PackMode != UploadOptions.DifferentialSignature && !(a.Parameters.PackMode == UploadOptions.SingleDifferentialSignature)).OrderBy(a => a.ModifiedDateTimeUTC).ToList();

					for (var j = 0; j < updatedFiles.Count; j++)
					{
						Dictionary<string, PlanItemHybrid> fileSetForAdd = new Dictionary<string, PlanItemHybrid>();
						fileSetForAdd.Add(updatedFiles[j].HistoryPath, updatedFiles[j]);
						fileSets.Add(fileSetForAdd);
						updatedFiles[j].IsUse = true;
					}

					Logger.Debug(Messages.CreationOfSetForUpdate(), fileSets.Count);
				}

				// Every item in files is uploaded whatever set it joined; the sets only go to
				// Finish.
				foreach (PlanItemHybrid item in files.Values)
					items.Add(item);

				// Created here only when the backup pass did not already make one.
				if (UploadManager == null)
				{
					UploadManager = new PlanUploadSession(CurrentBackupPlan.ID, History, Status(), false);
				}

				HybridWorker = CreateHybridUploader(sourceConnection, items);
				HybridWorker.SetSpaceLimit(HybridSpaceAvailable);
				HybridWorker.AddItemFoundHandler(hybridWorker_FileFound);
				UploadManager.AddItemProcessedHandler((sender, e) => ThrottleUploader(HybridWorker));

				// The second, empty item list means nothing is marked for removal at start.
				HybridWorker.Start(items, new PlanItems(), Plan().ID);

				Status().SearchFinished = true;
				UploadManager.PopulateOperations();

				Logger.Debug(Messages.CompletedFileEnumeration());

				UploadManager.Wait();

				Thread.Sleep(1000);

				((HybridUploader)HybridWorker).Finish(Plan(), planRun, fileSets, ((HybridUploader)HybridWorker).DeletedItems, logs, util, null);
			}
			catch
			{
				throw;
			}
		}
		finally
		{
			int maxConnections = History.GetMaxConnection(Transfer.GetConnection());

			Logger.Trace(Messages.SegmentSizeLimit(), History.MaxConnectionNumber, maxConnections);

			if (maxConnections != History.MaxConnectionNumber)
			{
				History.SetMaxConnectionNumber(maxConnections);
			}
		}
	}

	/// <summary>
	/// Hybrid items get the same space check as search results, followed by a throttle check on the
	/// sending worker.
	/// </summary>
	void hybridWorker_FileFound(object sender, EventArgs<BackupItem> e)
	{
		Logger.Trace(Messages.ItemFound(), e.Params.Path);
		CheckFileSizeLimit(e.Params);
		ThrottleUploader(sender as BackupFileUploader);
	}

	/// <summary>
	/// Turns on every history category, so comparisons consider old, deleted, broken, differential,
	/// block-level, archived, folder and encrypted-name versions.
	/// </summary>
	protected HistoryComparer CreateSearchOptions(BaseConnection connection, bool calculateCheckSum = true, bool includeHybrid = false)
	{
		HistoryComparer options = new HistoryComparer(connection, calculateCheckSum, includeHybrid);
		options.UseVersionHistory = true;
		options.UseDeletedVersions = true;
		options.UseBrokenVersions = true;
		options.UseDifferential = true;
		options.UseBlockLevel = true;
		options.UseArchives = true;
		options.UseFolders = true;
		options.UseEncryptedNames = true;
		return options;
	}

	/// <summary>
	/// Compression and encryption flags are captured before being switched off. Block-level,
	/// differential, shadow copy, fast scan, compression and encryption are all disabled so stored
	/// data moves unchanged, while the captured flags go to the uploader. Comparisons run in
	/// batches of 100.
	/// </summary>
	private BackupFileUploader CreateHybridCopyUploader(BaseConnection sourceConnection, BaseConnection destConnection)
	{
		HistoryComparer comparer = CreateSearchOptions(sourceConnection, Transfer.CalculateChecksum, true);
		comparer.BatchSize = 100;

		BackupFileSettings backupSettings = CreateBackupOptions();

		bool useFileCompression = backupSettings.UseCompression;
		bool useFileEncryption = backupSettings.UseEncryption;
		backupSettings.UseBlockLevelUpload = false;
		backupSettings.UseDifferentialUpload = false;
		backupSettings.AlwaysUseVSS = false;
		backupSettings.UseFastNtfsScan = false;
		backupSettings.UseCompression = false;
		backupSettings.UseEncryption = false;
		if (CurrentBackupPlan is Plan)
			backupSettings.ReBackupModifiedSinceUTC = ((Plan)CurrentBackupPlan).ReBackupModifiedSinceUTC;
		sourceConnection.SetBackupOptions(true, backupSettings);

		HybridFileIndex hybridIndex = new HybridFileIndex(backupSettings, Transfer, comparer, Plan().ID, CancelToken);
		BackupEngine engine = new BackupEngine(backupSettings, Transfer, Plan().ID, CancelToken);
		Transfer.Refresh();

		BackupFileUploader worker = new HybridCopyUploader(sourceConnection, GetImportStatus((BaseBackupPlan)Plan()), backupSettings, Transfer, engine, hybridIndex, Plan().ID, CancelToken, Status(), null, useFileCompression, useFileEncryption, IsGfsJobSelected);

		worker.WaitRequested += copyWorker_WaitRequested;
		worker.SetHybridMode(true);
		worker.AddRansomwareHandler(OnRansomwareFound);

		return worker;
	}

	/// <summary>
	/// Works like CreateHybridCopyUploader. Differences: the re-backup date comes from Exchange
	/// plans only, a HybridBackupEngine does the comparison, and the given items are used.
	/// </summary>
	private BackupFileUploader CreateHybridUploader(BaseConnection aConnection, PlanItems aItems)
	{
		HistoryComparer comparer = CreateSearchOptions(aConnection, Transfer.CalculateChecksum, true);

		BackupFileSettings backupSettings = CreateBackupOptions();

		bool useFileCompression = backupSettings.UseCompression;
		bool useFileEncryption = backupSettings.UseEncryption;
		backupSettings.UseBlockLevelUpload = false;
		backupSettings.UseDifferentialUpload = false;
		backupSettings.AlwaysUseVSS = false;
		backupSettings.UseFastNtfsScan = false;
		backupSettings.UseCompression = false;
		backupSettings.UseEncryption = false;
		if (Plan() is BackupExchangePlan)
			backupSettings.ReBackupModifiedSinceUTC = ((BackupExchangePlan)Plan()).ReBackupModifiedSinceUTC;
		aConnection.SetBackupOptions(true, backupSettings);

		BackupEngine engine = new BackupEngine(backupSettings, Transfer, Plan().ID, CancelToken);
		BackupEngine hybridEngine = new HybridBackupEngine(backupSettings, comparer, Plan().ID, CancelToken);
		Transfer.Refresh();

		BackupFileUploader worker = new HybridUploader(aConnection, GetImportStatus((BaseBackupPlan)Plan()), backupSettings, Transfer, engine, hybridEngine, Plan().ID, CancelToken, Status(), aItems, useFileCompression, useFileEncryption, IsGfsJobSelected);

		worker.WaitRequested += backupWorker_WaitRequested;
		worker.SetHybridMode(true);
		worker.AddRansomwareHandler(OnRansomwareFound);

		return worker;
	}

	/// <summary>
	/// Hybrid plans return their stored run ID as text (0 when none exists); other plans return the
	/// empty text.
	/// </summary>
	public string GetImportStatus(BaseBackupPlan aPlan)
	{
		if (!aPlan.IsHybrid())
		{
			return Messages.EmptyText();
		}

		return SqliteDatabaseAccessor.BaseDatabaseUtil.GetRunId(aPlan.ID.ToString()).ToString();
	}

	/// <summary>
	/// The maximum connection count is switched to the hybrid connection's value while commands are
	/// gathered, then set back in finally to the value for the plan connection.
	/// </summary>
	protected List<BrowseItem> GetDeleteCommands()
	{
		List<BrowseItem> items = null;
		Transfer.Refresh();
		int maxConnections = History.GetMaxConnection(PlanConnection);

		try
		{
			BaseConnection hybridConnection = Plan().GetActualHybridConnection();
			HistoryComparer options = CreateSearchOptions(hybridConnection, Transfer.CalculateChecksum, true);
			int hybridMaxConnections = History.GetMaxConnection(hybridConnection);
			History.SetMaxConnectionNumber(hybridMaxConnections);
			items = GetDeleteCommands(options, (RetentionPolicy)CurrentBackupPlan);
			Logger.Trace(Messages.DeleteCommandsCount(), items.Count);
		}
		finally
		{
			History.SetMaxConnectionNumber(maxConnections);
		}

		return items;
	}

	/// <summary>
	/// Subclasses that rely on retention deletes must override this; the base version always
	/// throws.
	/// </summary>
	protected virtual List<BrowseItem> GetDeleteCommands(HistoryComparer aOptions, RetentionPolicy aPolicy)
	{
		throw new Exception(Messages.DeleteCommandsNotSupported());
	}

	/// <summary>
	/// Returns a new list, so callers may change it without affecting the request.
	/// </summary>
	protected internal List<BrowseItem> CollectDeleteItems(IBackupRequest aRequest)
	{
		List<BrowseItem> items = new List<BrowseItem>();
		items.AddRange(aRequest.GetDeleteItems());
		return items;
	}

	protected virtual void PrepareDeletes(ProcessingArgs aArgs)
	{
	}

	/// <summary>
	/// True for any plan that is not a Plan, and for a Plan without IsArchive.
	/// </summary>
	private bool IsNotArchivePlan()
	{
		Plan currentPlan = Plan() as Plan;
		bool useArchive = currentPlan != null && currentPlan.IsArchive;
		return !useArchive;
	}

	/// <summary>
	/// Returns early when the folder is already marked deleted. Otherwise it marks, then deletes,
	/// and reports the elapsed time in days, hours, minutes and seconds, dropping the milliseconds.
	/// </summary>
	void RemoveDir(string path)
	{
		if (History.IsFolderDeleted(path))
			return;

		Stopwatch deletionMeasurer = Stopwatch.StartNew();

		Logger.Debug(Messages.WillRemoveEmptyDirectory() + path + Messages.DirectorySuffix());
		History.MarkDeletedFolders(path);

		Logger.Trace(Messages.RemovedEmptyDirectory());

		History.DeleteEmptyFolders(path);
		deletionMeasurer.Stop();
		TimeSpan ts = TimeSpan.FromMilliseconds(deletionMeasurer.ElapsedMilliseconds);
		string message = string.Format(Messages.EmptyFolderDeletionTime(), path, ts.Days,
			ts.Hours, ts.Minutes, ts.Seconds);
		Logger.Trace(message);
		((PlanTracker)History).SendInfo(message);
	}

	/// <summary>
	/// Runs only when the run was not interrupted. A ransomware detection or an upload error skips
	/// the deletion but still sets progress to 100. Both counters are reset first, so a skipped
	/// deletion reports zero.
	/// </summary>
	protected void DeleteOldVersions()
	{
		Status().FilesToDeleteCount = 0;
		Status().DeletedFileCount = 0;

		if (InterruptedReason == EngineInterruptedReason.None)
		{
			Status().Progress = 85;
			if (Status().IsRansomwareDetected)
			{
				Logger.Warning(Messages.RansomwareDetected());
			}
			else if (UploadManager.Error == null && IsNotArchivePlan())
			{
				object mode = Status().Mode;
				// Deleting is saved only when the current mode is not already a final or
				// interrupted state.
				if (!ByteEncoder.IsOneOf(mode, new object[] { ExecutionStatus.Success, ExecutionStatus.Warning, ExecutionStatus.Interrupted, ExecutionStatus.Canceled }))
				{
					Status().Save(ExecutionStatus.Deleting);
				}

				RemoveDir(Messages.DataFolder());
				RemoveDir(Messages.ArchiveFolder());

				using (ProcessingArgs deleteArgs = base.CreateTransfer(History, true))
				{
					// GFS plans skip PrepareDeletes, so their transfer has no deletes queued here.
					if (!CurrentBackupPlan.IsGFS)
					{
						PrepareDeletes(deleteArgs);
					}

					// The count to delete is read before WaitForTransfer; the deleted counts are
					// read after it finishes.
					Status().FilesToDeleteCount = deleteArgs.DeleteCount;
					WaitForTransfer();

					if (deleteArgs.DeletedCount > 0)
					{
						ErrorReporter.ReportDeletion(deleteArgs.DeletedCount, Messages.DeletingOldVersions(), Plan().ID, Connection(), DateTime.Now, 0);
					}

					if (deleteArgs.PriorityDeletedCount > 0)
					{
						ErrorReporter.ReportPriorityDeletion(deleteArgs.PriorityDeletedCount, Messages.DeletingOldVersions(), Plan().ID, Connection(), DateTime.Now, 0);
					}
				}

				Logger.Debug(Messages.FilesToDeleteCount(), Status().FilesToDeleteCount);
			}

			Status().Progress = 100;
		}

		base.WaitIfPaused(Messages.CheckProcessCompleted());
	}

	public BaseConnection MultiDeleteConnection
	{
		get { return multiDeleteConnection; }
		set { multiDeleteConnection = value; }
	}

	/// <summary>
	/// Connections without multi-delete get the item queued directly. Otherwise tasks build up into
	/// batches of at most 1000. For example, 900 pending plus an item with 150 tasks gives 1050:
	/// that item goes to overflow, the 900 are flushed, and the next call starts from the 150. A
	/// null item is the end-of-input flush signal.
	/// </summary>
	public void AddToDeleteQueue(ProcessingArgs aArgs, BackupItem aItem)
	{
		if (aItem != null && !aItem.Connection.IsSupportMultiDelete)
		{
			aArgs.Enqueue(aItem);
			return;
		}

		lock (deleteQueueLock)
		{
			if (aItem != null)
			{
				try
				{
					CommandArgs deleteArgs = null;

					BrowseItem browseItem = aItem as BrowseItem;
					if (browseItem != null)
					{
						deleteArgs = aItem.Connection.GetDeleteCommandEventArgs(browseItem);
					}

					HistoryItem historyItem = aItem as HistoryItem;
					if (historyItem != null)
					{
						deleteArgs = aItem.Connection.GetDeleteCommandEventArgs(historyItem);
					}

					// An item that is neither a BrowseItem nor a HistoryItem throws here. The
					// catch below only logs it, so that item is never queued.
					if (deleteArgs == null)
					{
						throw new InvalidOperationException();
					}

					// Local deletes bypass batching and return while the lock is still held by
					// this call.
					if (deleteArgs.CommandType == CommandType.LocalDelete)
					{
						aArgs.Enqueue(aItem);
						return;
					}

					List<FileRestoreTask> tasks = (List<FileRestoreTask>)deleteArgs.Tasks;

					if (pendingDeleteTasks == null)
					{
						pendingDeleteTasks = new List<FileRestoreTask>();
					}

					if (overflowDeleteTasks == null)
					{
						overflowDeleteTasks = new List<FileRestoreTask>();
					}

					if (pendingDeleteItems == null)
					{
						pendingDeleteItems = new List<BackupItem>();
					}

					if (overflowDeleteItems == null)
					{
						overflowDeleteItems = new List<BackupItem>();
					}

					// The overflow from the previous call becomes the start of a new batch;
					// pending was nulled by that call's flush.
					if (overflowDeleteTasks.Count > 0)
					{
						pendingDeleteTasks = new List<FileRestoreTask>(overflowDeleteTasks);
						overflowDeleteTasks.Clear();
						pendingDeleteItems = new List<BackupItem>(overflowDeleteItems);
						overflowDeleteItems.Clear();
					}

					if (pendingDeleteTasks.Count + tasks.Count <= 1000)
					{
						pendingDeleteTasks.AddRange(tasks);
						pendingDeleteItems.Add(aItem);
					}
					else
					{
						overflowDeleteTasks.AddRange(tasks);
						overflowDeleteItems.Add(aItem);
						flushPendingDeletes = true;
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex.Message, ex);
				}
			}
			else if (overflowDeleteTasks != null && overflowDeleteTasks.Count > 0)
			{
				// The end of input takes the overflow of the last item as the closing batch.
				pendingDeleteTasks = new List<FileRestoreTask>(overflowDeleteTasks);
				overflowDeleteTasks.Clear();
				pendingDeleteItems = new List<BackupItem>(overflowDeleteItems);
				overflowDeleteItems.Clear();
			}

			if (pendingDeleteTasks != null && overflowDeleteTasks != null && pendingDeleteItems != null && overflowDeleteItems != null)
			{
				// A batch goes out when an item overflowed, when it holds exactly 1000 tasks, or
				// at end of input.
				if (flushPendingDeletes || pendingDeleteTasks.Count == 1000 || aItem == null)
				{
					flushPendingDeletes = false;

					if (pendingDeleteTasks.Count == 0 || pendingDeleteItems.Count == 0)
					{
						return;
					}

					MultiDeleteItem multiDelete = new MultiDeleteItem(pendingDeleteTasks, pendingDeleteItems, MultiDeleteConnection);
					// The batch's item type is taken from its first item.
					multiDelete.SetItemType(pendingDeleteItems[0].GetType());

					Logger.Debug(Messages.MultiDeleteRange(), pendingDeleteTasks[0].Key, pendingDeleteTasks[pendingDeleteTasks.Count - 1].Key);
					Logger.Debug(Messages.MultiDeleteOverflow(), overflowDeleteTasks.Count, overflowDeleteItems.Count);

					aArgs.Enqueue(multiDelete);

					// Both pending lists are nulled after queuing, so the next call allocates
					// fresh lists rather than changing the queued batch.
					pendingDeleteItems = null;
					pendingDeleteTasks = null;
				}
			}
		}
	}

	/// <summary>
	/// Applies back-pressure. Once the queue reaches the maximum it sleeps in 1 s steps until the
	/// length falls below the continue level. For example, with 1000 and 500 it waits from 1000
	/// down to 499. Every item then goes through AddToDeleteQueue.
	/// </summary>
	public void EnqueueOperations(ProcessingArgs aArgs, List<BackupItem> aItems)
	{
		foreach (BackupItem item in aItems)
		{
			ThrowIfInterrupted();

			if (aArgs.QueueLength >= EngineSettings.Instance.UploadQueueMaximumItemsIn)
			{
				while (aArgs.QueueLength >= EngineSettings.Instance.UploadQueueItemsOnContinue)
				{
					if (Logger.IsTraceEnabled)
					{
						Logger.Trace(Messages.WaitingForDeleteQueue(), aArgs.QueueLength);
					}

					Thread.Sleep(1000);
					ThrowIfInterrupted();
				}
			}

			// Only the first multi-delete connection met is kept; later items do not change it.
			if (MultiDeleteConnection == null && item.Connection.IsSupportMultiDelete)
			{
				MultiDeleteConnection = item.Connection;
			}

			AddToDeleteQueue(aArgs, item);
			base.WaitIfPaused(Messages.DeletingFiles());
		}

		// The closing null call flushes whatever is still pending, with the overflow tasks left
		// from the last item.
		AddToDeleteQueue(aArgs, null);
		base.WaitIfPaused(Messages.DeletingFiles());
	}

	/// <summary>
	/// Uses two thresholds so the uploader does not toggle on every item. For example, with 1000
	/// and 500 it pauses at 1000 or more and resumes at 500 or fewer. Settings with the maximum not
	/// above the continue level are reset to 1000 and 500, and that call does nothing else.
	/// </summary>
	protected void ThrottleUploader(BackupFileUploader aUploader)
	{
		if (InterruptedReason == EngineInterruptedReason.None)
		{
			if (EngineSettings.Instance.UploadQueueMaximumItemsIn <= EngineSettings.Instance.UploadQueueItemsOnContinue)
			{
				Logger.Error(Messages.InvalidUploadQueueSettings());
				EngineSettings.Instance.UploadQueueMaximumItemsIn = 1000;
				EngineSettings.Instance.UploadQueueItemsOnContinue = 500;
				return;
			}

			int queued = UploadManager.QueuedCount;

			if (queued >= EngineSettings.Instance.UploadQueueMaximumItemsIn && !aUploader.IsPaused)
			{
				aUploader.Pause();
				return;
			}

			if (queued <= EngineSettings.Instance.UploadQueueItemsOnContinue && aUploader.IsPaused)
			{
				aUploader.Resume();
			}
		}
	}

	/// <summary>
	/// Also reports the total stored size on the hybrid connection when the plan has one.
	/// </summary>
	protected override void ReportUsage()
	{
		base.ReportUsage();

		BaseConnection hybridConnection = Plan().GetActualHybridConnection();
		if (hybridConnection != null)
		{
			long usage = SqliteDatabaseAccessor.GetDatabaseUtil(hybridConnection, false).GetTotalSize(true);
			MBSWebHelper.ReportUsage(hybridConnection, usage, CancelToken);
		}
	}

	/// <summary>
	/// SingleOrDefault returns null when no job matches, which becomes the not-found exception, and
	/// throws InvalidOperationException when several jobs share the name.
	/// </summary>
	private GFSJob GetGfsJob()
	{
		GFSJob job = CurrentBackupPlan.Jobs.SingleOrDefault(IsSelectedJob);

		if (job == null)
		{
			throw new Exception(Messages.GfsJobNotFound());
		}

		return job;
	}

	/// <summary>
	/// The context must match the plan: GFS plans need a GfsArchiveStore and others a
	/// HistoryComparer, or the casts throw.
	/// </summary>
	protected virtual FileIndex CreateFileIndex(IBackupFileSettings aSettings, AccountContext aContext, Guid aPlanId, ICancelable aCancel)
	{
		FileIndex index = null;

		if (CurrentBackupPlan.IsGFS)
		{
			index = new ArchiveFileIndex(aSettings, (BackupStoreProvider)aContext, ((GfsArchiveStore)aContext).JobName, ((GfsArchiveStore)aContext).BunchName, aCancel);
		}
		else
		{
			index = new BackupEngine(aSettings, (HistoryComparer)aContext, aPlanId, aCancel);
		}

		return index;
	}

	protected internal AccountContext GetBackupStore()
	{
		if (CurrentBackupPlan.IsGFS)
		{
			// The archive store is built once from GfsJobName and cached. Changing the job name
			// afterwards does not rebuild it.
			return archiveStore ?? (archiveStore = new GfsArchiveStore(Transfer, GfsJobName, CurrentBackupPlan.GetBunchName()));
		}

		return Transfer;
	}

	/// <summary>
	/// Increments the ransomware count and reports against the worker's connection, falling back to
	/// the plan connection when the sender is not an uploader.
	/// </summary>
	public void OnRansomwareFound(object sender, RansomwareEventArgs me)
	{
		PlanStatus status = Status();
		status.RansomwareFileCount++;

		BackupFileUploader worker = sender as BackupFileUploader;
		BaseConnection conn;
		if (worker == null)
		{
			conn = PlanConnection;
		}
		else
		{
			conn = worker.GetConnection();
		}

		OperationReport info = new OperationReport(conn, Resources.strHistoryMessage_RansomwareFound, OperationTypes.RansomwareFileFound, me.OldFileName, me.FileName, CurrentPlan.ID, me.FileId, 0, OperationResult.Failed);

		ErrorReporter.Report(info);
		Logger.Trace(Messages.RansomwareFilesFoundIn() + Plan().ToString());
	}

	/// <summary>
	/// Handler attached by CreateSearch for items found by the search session.
	/// </summary>
	void enumerator_FileFound(object sender, EventArgs<BackupItem> param)
	{
		CheckFileSizeLimit(param.Params);
	}

	/// <summary>
	/// Lets a paused run hold the copy worker until it resumes.
	/// </summary>
	void copyWorker_WaitRequested(object sender, EventArgs e)
	{
		base.WaitIfPaused(Messages.WaitingForUploadQueue());
	}

	void backupWorker_WaitRequested(object sender, EventArgs e)
	{
		base.WaitIfPaused(Messages.WaitingForUploadQueue());
	}

	/// <summary>
	/// Ordinal, case-sensitive comparison of the job name.
	/// </summary>
	private bool IsSelectedJob(GFSJob job)
	{
		return string.CompareOrdinal(job.Name, GfsJobName) == 0;
	}
}
