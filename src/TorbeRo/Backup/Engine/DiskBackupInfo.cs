/*
 * A settable description of a disk: its length, label, model, mount points text and used space.
 */
namespace TorbeRo.Backup.Engine
{
    public class DiskBackupInfo
    {
        public long Length { get; set; }

        public string Label { get; set; }

        public string Model { get; set; }

        public string MountPointsInfo { get; set; }

        public long UsedSpace { get; set; }
    }
}
