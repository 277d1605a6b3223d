/*
 * Holds the metadata of one disk-image backup: plan, block-level, compression and encryption
 * flags, creation time, sizes, image files and disk descriptions. New objects start with an empty
 * file list and an empty disk array rather than null.
 */
using System;
using System.Collections.Generic;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Metadata of one disk-image backup, stored as XML next to the image data.
    /// </summary>
    public class DiskImageBackupData
    {
        private const string MetadataFileName = "DiskImageBackupData.xml";

        public DiskImageBackupData()
        {
            Files = new List<DiskImageFile>();
            DiskInfo = new DiskInfoCommunication[0];
        }

        public string PlanId { get; set; }

        public bool BlockLevelBackup { get; set; }

        public bool Compressed { get; set; }

        public bool Encrypted { get; set; }

        public DateTime CreateDateUTC { get; set; }

        public long CompressedSize { get; set; }

        public long OriginalSize { get; set; }

        public List<DiskImageFile> Files { get; set; }

        public DiskInfoCommunication[] DiskInfo { get; set; }

        public static string GetDiskImageMetadataPath()
        {
            // A bare file name with no folder, so the path is relative.
            return MetadataFileName;
        }
    }
}
