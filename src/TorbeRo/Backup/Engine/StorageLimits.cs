/*
 * Quota figures of one storage account, kept per connection id in UpdateAccountResult; both limits
 * start out unbounded.
 */
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Space and restore quotas of one storage account.</summary>
    public class StorageLimits
    {
        /// <summary>
        /// Stays long.MaxValue, meaning no space limit, until a value is assigned.
        /// </summary>
        public long SpaceLimit { get; set; } = long.MaxValue;

        public long UsedSpace { get; set; }

        public SpaceLimitType SpaceLimitType { get; set; }

        public long RestoreLimit { get; set; } = long.MaxValue;

        public long RestoreUsed { get; set; }

        public GlacierRestoreType GlacierRestoreType { get; set; }
    }
}
