namespace TorbeRo.Backup.Engine
{
    public class SnapshotHandle
    {
    }
}
