/*
 * Restores one disk from a disk image to one of three destinations chosen by the plan: separate
 * volumes on existing disks, a whole physical disk, or a virtual disk file in a folder.
 * PrepareSourceDisk picks the path, and each path checks its destination before building an image
 * source or copy item and handing it to Runner.Execute, together with PlanConnection. The volume
 * and physical paths read the current disk list from DiskInfoProvider.Instance and refuse boot
 * destinations. The virtual path fills a missing name and capacity from the plan, checks the file
 * format and creates the folder before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using DiskInfo = TorbeRo.Backup.DiskImage.data.DiskInfoCommunication;

internal class DiskImageRestoreTask : DiskImageRestore
{
    public DiskImageRestoreTask(RestoreDiskImagePlan plan)
        : base(plan)
    {
    }

    /// <summary>
    /// check restore destinations and launch processing command
    /// </summary>
    protected override void PrepareSourceDisk(RestoreDisk restoreDisk)
    {
        // Specific partitions only matter for a hard-disk restore; any other destination goes to a
        // virtual disk file, whatever SpecificPartitions says.
        if (DiskImagePlan.IsRestoreToHardDisk())
        {
            if (DiskImagePlan.SpecificPartitions)
            {
                Logger.LogFormat(LocalizedStrings.Messages.RestoreFromDiskImageToDiskWithMultiVolume());
                RestoreToVolumes(restoreDisk);
            }
            else
            {
                Logger.LogFormat(LocalizedStrings.Messages.RestoreFromDiskImageToDisk());
                RestoreToPhysicalDisk(restoreDisk);
            }
        }
        else
        {
            Logger.LogFormat(LocalizedStrings.Messages.RestoreFromDiskImageToVirtualDiskFile());
            RestoreToVirtualDisk(restoreDisk);
        }
    }

    protected void RestoreToVolumes(RestoreDisk restoreDisk)
    {
        // The disk list is read once and passed to ActivateDestination, which binds each
        // RestoreVolume to its DestinationDisk and DestinationVolume used in the loop below.
        DiskInfo[] destinationDisks = DiskInfoProvider.Instance.GetDisks().ToArray();
        restoreDisk.ActivateDestination(destinationDisks);

        // Checks run per volume inside the loop, so if a later volume fails a check, the earlier
        // volumes have already been passed to Runner.Execute.
        foreach (RestoreDisk.RestoreVolume restoreVolume in restoreDisk.RestoreVolumes)
        {
            DiskInfo destinationDisk = restoreVolume.DestinationDisk;
            VolumeInfoCommunication destinationVolume = restoreVolume.DestinationVolume;

            if (destinationVolume.IsBoot)
            {
                throw new Exception(Resources.strRestoreToBootVolumeIsNotAllowed);
            }

            // Sector sizes must match exactly: a 512-byte source sector against a 4096-byte
            // destination sector throws with both sizes in the message.
            if (destinationDisk.Geometry.BytesPerSector != restoreVolume.SourceDisk.Geometry.BytesPerSector)
            {
                throw new DiskImageException(string.Format(LocalizedStrings.Messages.RestoreDestinationHasInvalidBytesPerSectorFormat(),
                        restoreVolume.SourceDisk.Geometry.BytesPerSector,
                        destinationDisk.Geometry.BytesPerSector));
            }

            var copyItem = new VolumeCopyItem(IDiskImageSource.FromVolume(restoreVolume), 
                DiskInfoProvider.GetVolumeManager(destinationDisk, destinationVolume), 
                PlanConnection);
            Runner.Execute(copyItem);
        }
    }

    protected void RestoreToVirtualDisk(RestoreDisk restoreDisk)
    {
        string destinationPath = PathUtil.RestoreUNC(DiskImagePlan.Destination);
        EngineSettings.Instance.FindShareAndConnect(destinationPath);

        // The name falls back to the plan's file name before logging, so the log line below shows
        // the name actually used.
        if (string.IsNullOrEmpty(restoreDisk.Name))
        {
            restoreDisk.Name = DiskImagePlan.VirtualImageFileName;
        }

        Logger.Log(LocalizedStrings.Messages.StartRestoreImageFormat() + DiskImagePlan.Destination + LocalizedStrings.Messages.ImageFileNameFormat() + restoreDisk.Name + LocalizedStrings.Messages.ImageFileFormatFormat() + DiskImagePlan.DiskImageFileFormat);

        // A capacity of 0 means none was set; GetValueOrDefault leaves it at 0 if the plan has no
        // capacity either.
        if (restoreDisk.Capacity == 0)
        {
            restoreDisk.Capacity = DiskImagePlan.VitrualDiskCapacity.GetValueOrDefault();
        }

        string imageName = RestoreDiskImagePlan.FormatVDiskName(restoreDisk.Name);
        // The format must be set and appear in VirtualDiskFileFormatList; otherwise the restore
        // stops before the folder is created or anything is written.
        if (DiskImagePlan.DiskImageFileFormat == null || !RestoreDiskImagePlan.VirtualDiskFileFormatList.Contains(DiskImagePlan.DiskImageFileFormat))
        {
            throw new Exception(string.Format(LocalizedStrings.Messages.UnknownFileFormatFormat(), DiskImagePlan.DiskImageFileFormat));
        }

        if (!Directory.Exists(destinationPath))
        {
            Directory.CreateDirectory(destinationPath);
        }

        IDiskImageSource diskBuilder;
        // Formats without a builder are written by DiskImageWriter to a file named imageName plus
        // the flat suffix plus the format name. Builder formats receive the bare imageName and the
        // format name separately.
        if (!DiskImagePlan.DiskImageFileFormat.UseBuilder)
        {
            diskBuilder =
                new DiskImageWriter(DiskImagePlan.GenericDiskAdapterType,
                    new DiskRestoreAdapter(restoreDisk),
                    destinationPath,
                    imageName + LocalizedStrings.Messages.VmwareFlatSuffix() + DiskImagePlan.DiskImageFileFormat.Name,
                    DiskImagePlan.DiskImageFileFormat.Name, DiskImagePlan.DiskImageFileFormat.VariantName);
        }
        else
        {

            diskBuilder =
                new BuilderDiskImage(DiskImagePlan.GenericDiskAdapterType,
                    new DiskRestoreAdapter(restoreDisk),
                    destinationPath,
                    imageName,
                    DiskImagePlan.DiskImageFileFormat.Name,
                    DiskImagePlan.DiskImageFileFormat.VariantName);
        }

        var virtualDiskCommand = new DiskUploadTask(diskBuilder, PlanConnection, SetProgressDescription);
        Runner.Execute(virtualDiskCommand);
    }

    protected void RestoreToPhysicalDisk(RestoreDisk restoreDisk)
    {
        Logger.Log(LocalizedStrings.Messages.ToDiskLabel() + restoreDisk.DestinationDiskId);
        IEnumerable<DiskInfo> diskInfoList = DiskInfoProvider.Instance.GetDisks();
        // The destination is matched by DiskId, not DiskNumber; DiskNumber is read only after the
        // disk is found.
        DiskInfo destinationDiskInfo = diskInfoList.FirstOrDefault(d => d.DiskId == restoreDisk.DestinationDiskId);

        if (destinationDiskInfo == null)
        {
            throw new TorbeRo.Backup.Engine.DiskImage.DiskImageFatalException(string.Format(LocalizedStrings.Messages.DestinationDiskDoesNotExistFormat(), restoreDisk.DestinationDiskId));
        }

        uint? destinationDiskNumber;

        // Any boot volume on the destination disk rules out the whole disk, because the entire
        // disk is overwritten.
        if (destinationDiskInfo.BootVolume != null)
        {
            throw new Exception(Resources.strRestoreToBootVolumeIsNotAllowed);
        }

        destinationDiskNumber = destinationDiskInfo.DiskNumber;
        if (!destinationDiskNumber.HasValue)
        {
            throw new NotSupportedException(LocalizedStrings.Messages.VolumeIsNotBoundToAnyDiskDrive());
        }
        var command = new DiskUploadTask(new PhysicalDiskImage(new DiskRestoreAdapter(restoreDisk), destinationDiskNumber.Value, DiskImagePlan.ResetControllerConfigForPhysicalRestore), PlanConnection, SetProgressDescription);
        Runner.Execute(command);
    }
}
