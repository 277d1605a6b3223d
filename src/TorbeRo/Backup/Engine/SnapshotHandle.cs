namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A virtual machine snapshot as handed to snapshot removal and changed-block queries. An
    /// interface, so that snapshot sources (e.g. VmConfigSource) can be cast to it.
    /// </summary>
    public interface SnapshotHandle
    {
    }
}
