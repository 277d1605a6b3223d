namespace TorbeRo.Backup.Engine
{
    public class CloudVMBackupEC2SnapshotData
    {
    }
}
