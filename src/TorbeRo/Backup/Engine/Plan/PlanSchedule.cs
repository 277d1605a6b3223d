using System;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// When a plan runs. NextRunTime and StopAfter are stored values (null: none).
    /// </summary>
    public class PlanSchedule
    {
        public bool Enabled { get; set; }

        public RecurType RecurType { get; set; }

        public DateTime? NextRunTime { get; set; }

        public TimeSpan? StopAfter { get; set; }
    }
}
