// Stand-in for the disk and volume enumeration of the machine: disks are the image files of the disk folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Status;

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
            return BlockUploadStreamFactory.GetPhysicalDisks().Select(d => d.GetDiskInfo()).ToList();
        }

        /// <summary>The disks: the *.img files of the DiskImagesFolder setting in name order (disk 0, 1, ...).</summary>
        public static List<string> ImagePaths()
        {
            string folder = EngineSettings.Instance.DiskImagesFolder;
            return string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? new List<string>()
                : Directory.GetFiles(folder, "*.img").OrderBy(p => p, System.StringComparer.Ordinal).ToList();
        }

        /// <summary>The image file of a disk number.</summary>
        public static string ImagePath(uint diskNumber)
        {
            return ImagePaths()[(int)diskNumber];
        }

        /// <summary>A writable stream over a destination volume.</summary>
        public static Stream GetVolumeManager(DiskInfoCommunication disk, VolumeInfoCommunication volume)
        {
            return new SubStream(new FileStream(ImagePath(disk.DiskNumber.Value), FileMode.Open, FileAccess.ReadWrite), Ownership.Dispose, volume.Offset, volume.Length);
        }
    }
}
