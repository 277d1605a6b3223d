using System;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Drive space of a path.</summary>
    public static class DriveSpace
    {
        /// <summary>A number of bytes; Value is the value.</summary>
        public struct ByteCount
        {
            public long Value;

            public ByteCount(long value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Free space for the current user, total size and total free space of the drive holding
        /// path; false when the drive cannot be read.
        /// </summary>
        public static bool TryGetSpace(string path, out ByteCount free, out ByteCount total, out ByteCount totalFree)
        {
            free = total = totalFree = new ByteCount(0);
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
                free = new ByteCount(drive.AvailableFreeSpace);
                total = new ByteCount(drive.TotalSize);
                totalFree = new ByteCount(drive.TotalFreeSpace);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
