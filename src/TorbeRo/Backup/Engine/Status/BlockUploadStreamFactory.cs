using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiscUtils;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Disks for the image and VM engines: the machine's disks, stored disks opened for reading,
    /// and upload streams over a disk's used blocks. The disks are the image files the disk
    /// stand-in (DiskImageDisk) opens; a stored disk is opened from its stored version.
    /// </summary>
    public static class BlockUploadStreamFactory
    {
        private static bool diskSpaceError;

        /// <summary>True when the last shadow copy failed for lack of disk space.</summary>
        public static bool IsDiskSpaceError()
        {
            return diskSpaceError;
        }

        public static void SetDiskSpaceError(bool value)
        {
            diskSpaceError = value;
        }

        public static List<DiskImageDisk> GetDisks()
        {
            return GetPhysicalDisks();
        }

        /// <summary>The machine's disks: the *.img files of the DiskImagesFolder setting, in name order.</summary>
        public static List<DiskImageDisk> GetPhysicalDisks()
        {
            return DiskInfoProvider.ImagePaths().Select((path, number) => DiskImageDisk.Open(path, (uint)number)).ToList();
        }

        /// <summary>The upload stream of a disk: the disk stream itself (an image disk's blocks are all read).</summary>
        public static Stream Create(Stream source, DiskInfoCommunication diskInfo)
        {
            return source;
        }

        /// <summary>Opens a stored disk through the locator; null when it is not found.</summary>
        public static VirtualDisk OpenDisk(string diskName, DiskFileLocator locator)
        {
            VMFile file = locator.Files.FirstOrDefault(f => f.HistoryPath.Split('\\', '/').Last() == diskName || BackupPathHelper.Unslash(f.HistoryPath) == diskName);
            BackupFileEntry entry = file == null ? null : new HistoryComparer(locator.Connection, true, false).GetFileEntry(file.HistoryPath);
            BackupVersion version = entry == null ? null : entry.FindVersion(file.DateModifiedUTC);
            if (version == null)
            {
                return null;
            }
            // The file systems a disk may hold, for FileSystemManager to detect.
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Ntfs.NtfsFileSystem).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Fat.FatFileSystem).Assembly);
            // A block-level version (an ESXi disk) is read as its bytes rebuilt from the block chain up to it.
            Stream stored = version.IsBlockLevel2
                ? new BlockLevelStream(locator.Connection, entry.Versions.Take(entry.Versions.IndexOf(version) + 1).Select(v => v.CloudPath).ToList())
                : locator.Connection.OpenStoredVersion(version.CloudPath);
            if (diskName.EndsWith(".vhd", StringComparison.OrdinalIgnoreCase))
            {
                return new DiscUtils.Vhd.Disk(stored, DiscUtils.Streams.Ownership.Dispose);
            }
            return new DiscUtils.Raw.Disk(stored, DiscUtils.Streams.Ownership.Dispose);
        }

        /// <summary>A file tracked for block-level backup, with the change map read for it.</summary>
        public class TrackedBlockFile
        {
            private readonly string path;
            private object changeMap;

            public TrackedBlockFile(string path)
            {
                this.path = path;
            }

            public static TrackedBlockFile[] FromPaths(string[] paths)
            {
                return paths.Select(p => new TrackedBlockFile(p)).ToArray();
            }

            /// <summary>The change map; null when none could be read.</summary>
            public object GetChangeMap()
            {
                return changeMap;
            }

            public void SetChangeMap(object map)
            {
                changeMap = map;
            }

            /// <summary>A line describing the file for the log.</summary>
            public string Describe(string separator)
            {
                return path + separator + (changeMap == null ? "-" : changeMap.ToString());
            }
        }
    }
}
