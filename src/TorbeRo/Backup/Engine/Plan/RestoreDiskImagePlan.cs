using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiscUtils;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreDiskImagePlan : RestoreDiskImagePlanBase
    {
        /// <summary>
        /// Virtual disk formats a disk can be restored to (DiscUtils format names and variants).
        /// </summary>
        public static readonly List<VirtualDiskFileFormat> VirtualDiskFileFormatList = new List<VirtualDiskFileFormat>
        {
            new VirtualDiskFileFormat("VHD", "fixed", false),
            new VirtualDiskFileFormat("VHD", "dynamic", true),
            new VirtualDiskFileFormat("VHDX", "fixed", false),
            new VirtualDiskFileFormat("VHDX", "dynamic", true),
            new VirtualDiskFileFormat("VMDK", "fixed", false),
            new VirtualDiskFileFormat("VMDK", "dynamic", true),
            new VirtualDiskFileFormat("VDI", "dynamic", true)
        };

        public RestoreDiskImagePlan()
        {
            RestoreDiskConfiguration = new RestoreDisk[0];
        }

        public RestoreDisk[] RestoreDiskConfiguration { get; set; }

        public bool SpecificPartitions { get; set; }

        public string VirtualImageFileName { get; set; }

        public VirtualDiskFileFormat DiskImageFileFormat { get; set; }

        public long? VitrualDiskCapacity { get; set; }

        public GenericDiskAdapterType GenericDiskAdapterType { get; set; }

        public bool ResetControllerConfigForPhysicalRestore { get; set; }

        public RestoreToVMwareArgs RestoreToVMware { get; set; }

        /// <summary>
        /// Restore onto disks of this machine: no virtual disk file, directory or cloud target.
        /// </summary>
        public bool IsRestoreToHardDisk()
        {
            return DiskImageFileFormat == null && RestoreToVMware == null && !IsRestoreToVirtualDisk()
                && !IsRestoreToEC2() && !IsRestoreToAzure() && !IsRestoreToGoogleCloudEngine()
                && DiskImageRestoreType != DiskImageRestoreTypeEnum.RESTORE_TO_DIRECTORY
                && DiskImageRestoreType != DiskImageRestoreTypeEnum.DIRECT_UPLOAD;
        }

        /// <summary>
        /// Makes the plan ready to run: a missing disk configuration becomes empty.
        /// </summary>
        public void Activate()
        {
            if (RestoreDiskConfiguration == null)
            {
                RestoreDiskConfiguration = new RestoreDisk[0];
            }
        }

        /// <summary>
        /// A file name for a virtual disk: characters not allowed in file names become '_'.
        /// </summary>
        public static string FormatVDiskName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "disk";
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Restores every stored disk, with its enabled (stored) volumes, to a disk of the same id.
        /// </summary>
        public static RestoreDisk[] CreateOneToOneRestoreDisks(DiskInfoCommunication[] disks)
        {
            var result = new List<RestoreDisk>();
            if (disks == null)
            {
                return result.ToArray();
            }
            foreach (DiskInfoCommunication disk in disks)
            {
                var restoreDisk = new RestoreDisk
                {
                    SourceDiskId = disk.DiskId,
                    SourceDisk = disk,
                    DestinationDiskId = disk.DiskId
                };
                foreach (VolumeInfoCommunication volume in disk.Volumes.Where(v => v.Enabled))
                {
                    restoreDisk.RestoreVolumes.Add(new RestoreDisk.RestoreVolume
                    {
                        SourceDisk = disk,
                        SourceVolume = volume,
                        DestinationVolumeIdentity = volume.Identity
                    });
                }
                result.Add(restoreDisk);
            }
            return result.ToArray();
        }
    }
}
