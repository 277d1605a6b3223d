namespace TorbeRo.Backup.Engine
{
    public class VimSnapshotDescription
    {
    }
}
