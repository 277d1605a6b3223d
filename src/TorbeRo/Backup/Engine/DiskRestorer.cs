using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Reads the stored parts of a disk-image backup back: volume images, boot records and their
    /// versions.
    /// </summary>
    public abstract class DiskRestorer
    {
        /// <summary>Lets DiscUtils detect the file systems of restored volumes and open the VHD files of restored disks.</summary>
        static DiskRestorer()
        {
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhd.Disk).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Ntfs.NtfsFileSystem).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Fat.FatFileSystem).Assembly);
        }

        /// <summary>Opens the stored image of a volume.</summary>
        public abstract SparseStream OpenVolume(string containerPath, VolumeInfoCommunication volume, AccessMode accessMode, CacheControlMode cacheControl);

        /// <summary>Opens the stored boot record of a disk.</summary>
        public abstract SparseStream OpenBootRecord(DiskInfoCommunication disk);

        /// <summary>The stored version of a disk's boot record, or null.</summary>
        public abstract BackupVersion GetBootRecordVersion(DiskInfoCommunication disk);

        /// <summary>The stored version of a file, or null.</summary>
        public abstract BackupVersion GetFileVersion(string historyPath, bool throwIfMissing);
    }
}
