using System;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Drive space of a path (obfuscated name).</summary>
    public static class BcZ
    {
        /// <summary>A number of bytes; Emo is the value.</summary>
        public struct BDb
        {
            public long Emo;

            public BDb(long value)
            {
                Emo = value;
            }
        }

        /// <summary>
        /// Free space for the current user, total size and total free space of the drive holding
        /// path; false when the drive cannot be read.
        /// </summary>
        public static bool A(string path, out BDb free, out BDb total, out BDb totalFree)
        {
            free = total = totalFree = new BDb(0);
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                free = new BDb(drive.AvailableFreeSpace);
                total = new BDb(drive.TotalSize);
                totalFree = new BDb(drive.TotalFreeSpace);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
