using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// The cache mode a restore starts with (the level stays NotUsed until set).
    /// </summary>
    public class DefaultCacheControl : CacheControlMode
    {
    }
}
