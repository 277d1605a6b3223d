/*
 * Restores a disk image into Amazon EC2. One Ec2Client, built in the constructor from the plan's
 * EC2 arguments, is shared by every disk upload and by the final step. Each PrepareSourceDisk call
 * queues an Ec2DiskUpload in ec2Tasks and runs it, and OnCompleted then joins all the collected
 * uploads with one JoinDisksCommand.
 */
using System.Collections.Generic;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

internal class Ec2RestoreTask : DiskImageRestore
{
    private readonly Ec2Client ec2Provider;

    /// <summary>
    /// Holds every disk upload of this restore in call order, so OnCompleted can join them. Entries
    /// are only added.
    /// </summary>
    protected readonly List<Ec2DiskUpload> ec2Tasks = new List<Ec2DiskUpload>();

    public Ec2RestoreTask(RestoreDiskImagePlan plan) : base(plan)
    {
        ec2Provider = new Ec2Client(new ClientConfigFactory(), plan.RestoreToEC2);
    }

    /// <summary>
    /// check restore destinations and launch processing command
    /// </summary>
    protected override void PrepareSourceDisk(RestoreDisk restoreDisk)
    {
        Logger.LogFormat(LocalizedStrings.Messages.StartRestoringToEc2());

        RestoreDiskToEc2(restoreDisk);
    }

    private void RestoreDiskToEc2(RestoreDisk restoreDisk)
    {
        // The tags are written into the plan's EC2 arguments before the upload is created, so the
        // upload and the final step see them.
        DiskImagePlan.RestoreToEC2.InstancePlanTag = DiskImagePlan.Name;
        DiskImagePlan.RestoreToEC2.InstanceNameTag = Plan().GetActualConnection().BackupPath + LocalizedStrings.Messages.RestoredFromTordaFenBackup();

        Logger.Log(LocalizedStrings.Messages.StartRestoringToEc2API());

        // The third argument is true for every restore type except EBSSnapshotToStandaloneAMI.
        var diskRestore = new Ec2DiskUpload(new DiskRestoreAdapter(restoreDisk), ec2Provider, DiskImagePlan.RestoreToEC2.EC2RestoreType != RestoreToEC2Args.EC2RestoreTypeEnum.EBSSnapshotToStandaloneAMI, false);
        ec2Tasks.Add(diskRestore);

        var command = new DiskUploadTask(diskRestore, PlanConnection, SetProgressDescription);
        Runner.Execute(command);
    }

    protected override void OnCompleted()
    {
        Status().Save(ExecutionStatus.Uploading); //re-set the status, since restore has set it to "Restoring." Need to be "Uploading" to revert it back properly
        Logger.Log(LocalizedStrings.Messages.StartFinalizingEC2());

        // The join uses SetStatusDescription, so each progress text is saved to the status at once
        // rather than waiting for a later save.
        Runner.Execute(new JoinDisksCommand(ec2Tasks, ec2Provider, SetStatusDescription));

        Status().Description = LocalizedStrings.Messages.Canceled();
        Runner.Wait();
        Logger.Log(LocalizedStrings.Messages.FinishedFinalizingEC2());
    }

    protected override void OnStarting()
    {
        // Runs before any disk upload is prepared, so the chunk size of -1 is in place on the S3
        // output stream first.
        ec2Provider.GetS3OutputStream(false).SetChunkSize(-1);
    }

    private void SetStatusDescription(string description)
    {
        Status().Description = description;
        Status().SaveAlways();
    }
}
