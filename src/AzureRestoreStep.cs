/*
 * Restores disk images to Azure by queueing one upload task per restore disk on the shared runner
 * and keeping each upload in _uploads. When the base restore completes, a finalize task built over
 * every kept upload is queued and the runner is executed again. The status is saved as Downloading
 * before that run and as Syncing after it. Progress text from uploads and finalization is copied
 * into the status description and saved at once.
 */
using System.Collections.Generic;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

internal class AzureRestoreStep : DiskImageRestore
{
	private AzureRestoreClient _azureClient;
	/// <summary>
	/// Filled by RestoreDiskToAzure and handed whole to the finalize task, so it must hold every
	/// upload queued in this run.
	/// </summary>
	private readonly List<AzureDiskUpload> _uploads = new List<AzureDiskUpload>();

	public AzureRestoreStep(RestoreDiskImagePlan plan)
		: base(plan)
	{
		_azureClient = new AzureRestoreClient(new ClientConfigFactory(), DiskImagePlan.RestoreToAzure);
	}

	protected override void PrepareSourceDisk(RestoreDisk restoreDisk)
	{
		Logger.TraceFormat(LocalizedStrings.Messages.PreparingRestoreDisk());
		RestoreDiskToAzure(restoreDisk);
	}

	protected void RestoreDiskToAzure(RestoreDisk restoreDisk)
	{
		DiskImagePlan.RestoreToAzure.InstancePlanTag = DiskImagePlan.Name;
		DiskImagePlan.RestoreToAzure.InstanceNameTag = Plan().GetActualConnection().BackupPath + LocalizedStrings.Messages.AzureInstanceNameSuffix();

		// Only the FullBackup restore type turns off creation of missing items, and the same flag
		// is passed for both creation arguments of the upload.
		bool createMissingItems = DiskImagePlan.RestoreToAzure.AzureRestoreType != RestoreToAzureArgs.AzureRestoreTypeEnum.FullBackup;
		Logger.Info(LocalizedStrings.Messages.StartingRestoreToAzureHost());

		var upload = new AzureDiskUpload(new DiskRestoreAdapter(restoreDisk), _azureClient, createMissingItems, createMissingItems);
		_uploads.Add(upload);
		var uploadTask = new DiskUploadTask(upload, PlanConnection, new DiskUploadHandler.ProgressHandler(UpdateDescription));
		Runner.Add(uploadTask);
	}

	protected override void OnCompleted()
	{
		Status().Save(ExecutionStatus.Downloading);
		Logger.Info(LocalizedStrings.Messages.StartingDownload());
		Runner.Add(new AzureFinalizeTask(_uploads, _azureClient, new AzureFinalizeTask.AzureFinalizeCallback(UpdateFinalizeDescription)));
		Status().Description = LocalizedStrings.Messages.ProcessingNow();
		Runner.Execute();
		Status().Save(ExecutionStatus.Syncing);
		Logger.Info(LocalizedStrings.Messages.DownloadFinished());
	}

	protected override void OnStarting()
	{
		_azureClient.GetStorageClient(false).SetChunkSize(-1L);
	}

	private void UpdateDescription(string message)
	{
		Status().Description = message;
		Status().SaveAlways();
	}

	private void UpdateFinalizeDescription(string message)
	{
		Status().Description = message;
		Status().SaveAlways();
	}
}
