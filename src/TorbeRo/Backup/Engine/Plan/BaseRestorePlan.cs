/*
 * Restore settings shared by restore plans: delete plan, history use, source prefix, restore
 * limit, archive retrieval options and a point in time.
 */
using System;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    public class BaseRestorePlan : BasePlan
    {
        public DeletePlan DeletePlan { get; set; }

        public bool UseHistory { get; set; }

        public string RestoreSourcePrefix { get; set; }

        public bool LimitRestore { get; set; }

        public GlacierRestoreTiers GlacierRestoreTier { get; set; }

        public string RehydratePriority { get; set; }

        public DateTime PointInTime { get; set; }

        public DateTime PointInTimeUTC
        {
            // ToUniversalTime converts a Local or Unspecified value from local time and returns a
            // Utc value unchanged.
            get { return PointInTime.ToUniversalTime(); }
        }
    }
}
