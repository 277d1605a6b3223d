/*
 * Holds the file path of one disk of a Hyper-V snapshot.
 */
namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class HyperVSnapshotDisk
    {
        public string Path { get; set; }
    }
}
