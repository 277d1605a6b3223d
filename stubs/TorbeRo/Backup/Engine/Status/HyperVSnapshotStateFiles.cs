// Stand-in for the snapshot state files of a Hyper-V machine, read from the shadow copy.
namespace TorbeRo.Backup.Engine.Status
{
    public class HyperVSnapshotStateFiles : HyperVConfigFileSet
    {
        public HyperVSnapshotStateFiles(string[] stateFiles) : base(stateFiles)
        {
        }
    }
}
