using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The retention search over the stored versions of virtual machines under the given history
    /// paths of one host. Which versions fall out of retention follows the storage design.
    /// </summary>
    public class VmBrowseRequest : IBackupRequest
    {
        public VmBrowseRequest(string host, HostType hostType, string[] paths, RetentionPolicy policy, HistoryDatabase counter, AccountContext context, object errorTracker)
        {
            Host = host;
            HostType = hostType;
            Paths = paths;
            Policy = policy;
            Counter = counter;
            Context = context;
        }

        public string Host { get; private set; }

        public HostType HostType { get; private set; }

        public string[] Paths { get; private set; }

        protected RetentionPolicy Policy { get; private set; }

        protected HistoryDatabase Counter { get; private set; }

        protected AccountContext Context { get; private set; }

        private readonly List<BrowseItem> items = new List<BrowseItem>();

        /// <summary>The versions of the files under each machine's folder that the plan's retention lets go.</summary>
        protected override void Run()
        {
            BaseBackupPlan plan = Policy as BaseBackupPlan;
            var retention = new RetentionTask(plan, (HistoryComparer)Context, null);
            foreach (string path in Paths)
            {
                string root = LocalPathResolver.GetPath(true, Host, HostType, path, null).Replace('\\', '/') + "/";
                foreach (TorbeRo.Backup.Engine.PlanHistory.File file in Context.GetDatabase().GetFiles().Where(f => f.HistoryPath.StartsWith(root, StringComparison.Ordinal)))
                {
                    items.AddRange(retention.GetVersionsToDelete(file, plan == null || !plan.RetentionDeleteLastVersion));
                }
            }
        }

        public override IEnumerable<BrowseItem> GetDeleteItems()
        {
            return items;
        }
    }
}
