namespace TorbeRo.Backup.Engine
{
    /// <summary>What a shadow-copy snapshot is taken for.</summary>
    public enum VssSnapshotTarget
    {
        DatabaseLogFiles
    }
}
