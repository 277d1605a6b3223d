/*
 * Restores disk images to GCE. Each restore disk sets tags on the plan's GCE arguments, becomes an
 * upload queued on the shared runner, and is kept in RestoreTasks. On completion a cleanup job
 * over all kept uploads is queued and the runner is executed again, with progress text written
 * straight to the status. OnStarting clears the cleanup job's instance for this client.
 */
using System.Collections.Generic;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

internal class GceRestoreStep : DiskImageRestore
{
	private GceRestoreClient _gceClient;
	protected readonly List<GceDiskUpload> RestoreTasks = new List<GceDiskUpload>();

	public GceRestoreStep(RestoreDiskImagePlan plan)
		:
			base(plan)
	{
		_gceClient = new GceRestoreClient(new ClientConfigFactory(), plan.RestoreToGCE);
	}

	protected override void PrepareSourceDisk(RestoreDisk restoreDisk)
	{
		DiskImagePlan.RestoreToGCE.InstancePlanTag = DiskImagePlan.Name;
		DiskImagePlan.RestoreToGCE.InstanceNameTag = Plan().GetActualConnection().BackupPath + LocalizedStrings.Messages.GceInstanceNameSuffix();
		Logger.Info(LocalizedStrings.Messages.InCurrentVersionGcePlan());

		// Any restore type other than FullBackup makes the upload create missing items.
		bool isFullBackup = DiskImagePlan.RestoreToGCE.GCERestoreType ==
		                    RestoreToGCEArgs.GCERestoreTypeEnum.FullBackup;

		var upload = new GceDiskUpload(new DiskRestoreAdapter(restoreDisk), _gceClient, !isFullBackup, _gceClient.Config.DriversUrl);

		RestoreTasks.Add(upload);

		var uploadTask = new DiskUploadTask(upload, PlanConnection, new DiskUploadHandler.ProgressHandler(SetProgressDescription));

		Runner.Add(uploadTask);
	}

	protected override void OnCompleted()
	{
		Status().Save(ExecutionStatus.Downloading);
		Logger.Info(LocalizedStrings.Messages.StartingDownload());
		Runner.Add(new GceCleanupJob(RestoreTasks, _gceClient, new GceCleanupJob.GceCleanupCallback(UpdateDescription)));
		Status().Description = LocalizedStrings.Messages.ProcessingNow();
		Runner.Execute();
		Logger.Info(LocalizedStrings.Messages.DownloadFinished());
	}

	protected override void OnStarting()
	{
		GceCleanupJob.ClearInstance(_gceClient);
	}

	private void UpdateDescription(string message)
	{
		Status().Description = message;
		Status().SaveAlways();
	}
}
