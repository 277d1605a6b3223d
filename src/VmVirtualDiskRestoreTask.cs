/*
 * Restores each virtual machine disk into a virtual disk image file under a destination path.
 * RestoreDisk resolves the path, connects its share, checks the image format, creates the folder,
 * then wraps the disk content in a cached stream and queues one DiskUploadTask per disk on the
 * Runner. FinishRestore is empty, so this class does not start the queued jobs itself.
 */
using System;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using DiscUtils;

class VmVirtualDiskRestoreTask : VirtualMachineRestoreBase {
    protected RestoreVirtualMachinesToCloudPlan VmRestorePlan;

    public VmVirtualDiskRestoreTask(RestoreVirtualMachinesToCloudPlan plan) : base(plan) {
        VmRestorePlan = plan;
    }

    protected override void FinishRestore(string instanceName) {
    }

    protected override void RestoreDisk(VirtualDisk disk, string diskName) {
        string destinationPath = PathUtil.RestoreUNC(VmRestorePlan.Destination);

        EngineSettings.Instance.FindShareAndConnect(destinationPath);
        string vdiskName = RestoreDiskImagePlan.FormatVDiskName(diskName);

        // A null format or one missing from VirtualDiskFileFormatList throws before any folder is
        // created or job is queued.
        if (VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat == null ||
            !RestoreDiskImagePlan.VirtualDiskFileFormatList.Contains(VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat)) {
            throw new Exception(string.Format(LocalizedStrings.Messages.Fu(), VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat));
        }

        if (!Directory.Exists(destinationPath)) {
            Directory.CreateDirectory(destinationPath);
        }

        // Unlike the cloud restore, this stream gets a DefaultCacheControl instead of null.
        var diskStream = new DiskContentStream(disk.Content, diskName, disk.Geometry, new DefaultCacheControl());
        IDiskImageSource diskImage;
        // The writer gets a full file name built from vdiskName, a separator and the format's
        // Name; the builder receives only vdiskName.
        if (!VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat.UseBuilder) {
            diskImage = new DiskImageWriter(VmRestorePlan.RestoreToVirtualDisk.GenericDiskAdapterType, diskStream, destinationPath, vdiskName + LocalizedStrings.Messages.Da() + VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat.Name, VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat.Name, VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat.VariantName);
        } else {
            diskImage = new BuilderDiskImage(VmRestorePlan.RestoreToVirtualDisk.GenericDiskAdapterType, diskStream, destinationPath, vdiskName, VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat.Name, VmRestorePlan.RestoreToVirtualDisk.DiskImageFileFormat.VariantName);
        }

        var uploadJob = new DiskUploadTask(diskImage, PlanConnection, SetProgressDescription);
        // The cast selects the Add overload taking IJob.
        Runner.Add((IJob)uploadJob);
    }
}
