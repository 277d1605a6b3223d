// Stand-in for the disk and volume enumeration of the machine: disks are the image files of the disk folder.
using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine
{
    public class DiskInfoProvider
    {
        private static readonly DiskInfoProvider instance = new DiskInfoProvider();

        public static DiskInfoProvider Instance
        {
            get { return instance; }
        }

        public IEnumerable<DiskInfoCommunication> GetDisks()
        {
            throw new NotImplementedException();
        }

        /// <summary>A writable stream over a destination volume.</summary>
        public static Stream GetVolumeManager(DiskInfoCommunication disk, VolumeInfoCommunication volume)
        {
            throw new NotImplementedException();
        }
    }
}
