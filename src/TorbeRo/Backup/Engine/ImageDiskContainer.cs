/*
 * Holds one settable snapshot id string for a disk image, nothing else.
 */
namespace TorbeRo.Backup.Engine
{
    public class ImageDiskContainer
    {
        public string SnapshotId { get; set; }
    }
}
