using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Metadata of one system-image backup, stored as XML next to the image files.
    /// </summary>
    public class SystemImageBackupData
    {
        public SystemImageBackupData()
        {
            Files = new List<SystemImageFile>();
        }

        public SystemImageBackupKinds Kind { get; set; }

        public string BackupFolderName { get; set; }

        public bool Compressed { get; set; }

        public bool Encrypted { get; set; }

        public DateTime CreateDateUTC { get; set; }

        public long CompressedSize { get; set; }

        public long OriginalSize { get; set; }

        public List<SystemImageFile> Files { get; set; }
    }
}
