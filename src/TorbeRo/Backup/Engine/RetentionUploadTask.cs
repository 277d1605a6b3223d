using System;
using System.Collections.Generic;
using System.Threading;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Retention search over disk-image backups; versions of disks that failed in this run are
    /// kept.
    /// </summary>
    public class RetentionUploadTask : RetentionRequest
    {
        public RetentionUploadTask(RetentionPolicy policy, HistoryDatabase database, AccountContext context, Mutex counters, string erroredDisks, string planId)
        {
            Policy = policy;
            Database = database;
            Context = context;
            Counters = counters;
            ErroredDisks = erroredDisks;
            PlanId = planId;
        }

        public RetentionPolicy Policy { get; private set; }

        public HistoryDatabase Database { get; private set; }

        public AccountContext Context { get; private set; }

        public Mutex Counters { get; private set; }

        public string ErroredDisks { get; private set; }

        public string PlanId { get; private set; }

        /// <summary>None yet: a block-level version needs every version back to its full one, so chains are kept whole.</summary>
        public override IEnumerable<BrowseItem> GetDeleteItems()
        {
            return new BrowseItem[0];
        }
    }
}
