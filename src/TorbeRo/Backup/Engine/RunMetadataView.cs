namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The hybrid search a backup session pairs with its own run.
    /// </summary>
    public class RunMetadataView : HybridRequest
    {
    }
}
