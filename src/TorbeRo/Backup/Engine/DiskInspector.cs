using System.IO;
using System.Linq;
using DiscUtils;
using DiscUtils.Partitions;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Looks into the disk of a booted test machine for signs that its OS has started.
    /// </summary>
    public class DiskInspector
    {
        /// <summary>Where a started SSH service leaves its sign on the boot volume.</summary>
        public const string SshSignPath = @"ProgramData\ssh\sshd.pid";

        /// <summary>The boot volume's file system (label as the key, SSH alive when its sign is there), or null when the disk has none.</summary>
        public DiskInspectionResult Inspect(VirtualDisk disk)
        {
            using (DiscFileSystem fs = OpenBootVolume(disk))
            {
                if (fs == null)
                {
                    return null;
                }
                var result = new DiskInspectionResult { BackupKey = fs.VolumeLabel };
                result.SetSshAlive(fs.FileExists(SshSignPath));
                return result;
            }
        }

        /// <summary>
        /// The file system of the volume a machine boots from: a disk with the boot signature, its
        /// active partition (the first one on GPT); null when there is none DiscUtils reads.
        /// </summary>
        public static DiscFileSystem OpenBootVolume(VirtualDisk disk)
        {
            var sector = new byte[512];
            disk.Content.Position = 0;
            disk.Content.Read(sector, 0, 512);
            PartitionInfo partition = sector[510] != 0x55 || sector[511] != 0xAA || disk.Partitions == null ? null
                : disk.Partitions.Partitions.FirstOrDefault(p => !(p is BiosPartitionInfo) || ((BiosPartitionInfo)p).IsActive);
            if (partition == null)
            {
                return null;
            }
            Stream volume = partition.Open();
            DiscUtils.FileSystemInfo info = FileSystemManager.DetectFileSystems(volume).FirstOrDefault();
            return info == null ? null : info.Open(volume);
        }

        public class DiskInspectionResult
        {
            private bool win8Detected;
            private bool win10Detected;
            private bool sshAlive;

            public string BackupKey { get; set; }

            public void SetWin8Detected(bool value)
            {
                win8Detected = value;
            }

            public void SetWin10Detected(bool value)
            {
                win10Detected = value;
            }

            public void SetSshAlive(bool value)
            {
                sshAlive = value;
            }

            public bool IsOsLoaded()
            {
                return win8Detected || win10Detected;
            }

            public bool IsSshAlive()
            {
                return sshAlive;
            }
        }
    }
}
