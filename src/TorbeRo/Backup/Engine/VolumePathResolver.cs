using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Maps local paths to the disks and volumes of a disk-image backup, and volumes to the
    /// history paths their images are stored under.
    /// </summary>
    public static class VolumePathResolver
    {
        /// <summary>Id of the disk holding the volume that <paramref name="path"/> lies on.</summary>
        public static Guid? FindDiskId(string path, DiskInfoCommunication[] disks)
        {
            DiskInfoCommunication disk = (disks ?? new DiskInfoCommunication[0])
                .Where(d => FindVolume(d, path) != null)
                .OrderByDescending(d => MatchLength(FindVolume(d, path), path))
                .FirstOrDefault();
            return disk != null ? disk.DiskId : (Guid?)null;
        }

        /// <summary>The volume of disk <paramref name="diskId"/> that <paramref name="path"/> lies on.</summary>
        public static VolumeInfoCommunication FindVolume(Guid diskId, string path, DiskInfoCommunication[] disks)
        {
            DiskInfoCommunication disk = (disks ?? new DiskInfoCommunication[0]).FirstOrDefault(d => d.DiskId == diskId);
            return disk != null ? FindVolume(disk, path) : null;
        }

        /// <summary>History path of a volume image.</summary>
        public static string VolumeImage(Guid diskId, string folderName, FileSystemType fileSystemType, string identity, bool isBitLockerMode)
        {
            var name = new StringBuilder();
            foreach (char c in identity ?? string.Empty)
            {
                name.Append(char.IsLetterOrDigit(c) || c == '-' || c == '{' || c == '}' ? c : '_');
            }
            name.Append('.').Append(fileSystemType);
            if (isBitLockerMode)
            {
                name.Append(".bitlocker");
            }
            return folderName + "/" + diskId.ToString("D") + "/" + name;
        }

        /// <summary>History path of a disk's boot record (the sectors before its first volume).</summary>
        public static string BootRecord(Guid diskId, string folderName)
        {
            return folderName + "/" + diskId.ToString("D") + "/mbr";
        }

        /// <summary>The part of <paramref name="path"/> below its volume root.</summary>
        public static string PathInVolume(string path)
        {
            // A drive path (C:\a) keeps its drive root where the platform's own root differs (Mono reads it as relative).
            string root = path.Length > 1 && path[1] == ':' ? path.Substring(0, 2) : Path.GetPathRoot(path) ?? string.Empty;
            string rest = path.Substring(root.Length).Replace('/', '\\');
            return "\\" + rest.TrimStart('\\');
        }

        public static string GetDiskNames(DiskInfoCommunication[] disks)
        {
            return string.Join(", ", (disks ?? new DiskInfoCommunication[0])
                .Where(d => d.Enabled)
                .Select(d => string.IsNullOrEmpty(d.Model) ? d.DiskId.ToString() : d.Model));
        }

        private static VolumeInfoCommunication FindVolume(DiskInfoCommunication disk, string path)
        {
            return (disk.Volumes ?? new VolumeInfoCommunication[0])
                .Where(v => MatchLength(v, path) > 0)
                .OrderByDescending(v => MatchLength(v, path))
                .FirstOrDefault();
        }

        private static int MatchLength(VolumeInfoCommunication volume, string path)
        {
            int best = 0;
            string normalized = (path ?? string.Empty).Replace('/', '\\');
            foreach (string mountPoint in volume.MountPoints ?? new string[0])
            {
                string mp = mountPoint.Replace('/', '\\').TrimEnd('\\');
                if (mp.Length > 0 && mp.Length >= best
                    && (string.Equals(normalized.TrimEnd('\\'), mp, StringComparison.OrdinalIgnoreCase)
                        || normalized.StartsWith(mp + "\\", StringComparison.OrdinalIgnoreCase)))
                {
                    best = mp.Length;
                }
            }
            return best;
        }
    }
}
