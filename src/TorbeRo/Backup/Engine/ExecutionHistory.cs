using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Record of the last run of a plan that restores into a deduplication repository.
    /// </summary>
    public class ExecutionHistory
    {
        public Guid PlanId { get; set; }

        public ExecutionStatus Mode { get; set; }

        public string DedupDatabaseName { get; set; }

        public ExecutionStatus LastRunResult { get; set; }

        public DateTime LastUpdateDateUtc { get; set; }
    }
}
