// Stand-in for the VSS snapshot context of the Hyper-V host: the only context the host folder stand-in uses.
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Context of a shadow-copy snapshot set.
    /// </summary>
    public enum VssSnapshotContext
    {
        AppRollback
    }
}
