using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// How a restore uses its local block cache.
    /// </summary>
    public class CacheControlMode
    {
        public CacheAccessLevel AccessLevel { get; private set; }

        public virtual void SetAccessLevel(CacheAccessLevel level)
        {
            AccessLevel = level;
        }
    }
}
