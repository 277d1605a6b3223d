using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The retention search over the stored versions of virtual machines under the given history
    /// paths of one host: each stored file of the named machines loses the versions the plan's
    /// retention settings let go, as a file of a file backup does.
    /// </summary>
    public class VmBrowseRequest : IBackupRequest
    {
        private readonly List<BrowseItem> deleteItems = new List<BrowseItem>();
        public VmBrowseRequest(string host, HostType hostType, string[] paths, RetentionPolicy policy, HistoryDatabase counter, AccountContext context, object errorTracker)
        {
            Host = host;
            HostType = hostType;
            Paths = paths;
            Policy = policy;
            History = counter;
            Context = context;
        }

        public string Host { get; private set; }

        public HostType HostType { get; private set; }

        public string[] Paths { get; private set; }

        protected RetentionPolicy Policy { get; private set; }

        protected HistoryDatabase History { get; private set; }

        protected AccountContext Context { get; private set; }

        public override IEnumerable<BrowseItem> GetDeleteItems()
        {
            return deleteItems;
        }

        protected override void Run()
        {
            var task = new RetentionTask(Policy as SettingsBase, (HistoryComparer)Context, null);
            var plan = Policy as BaseBackupPlan;
            foreach (string vm in Paths)
            {
                string folder = HistoryComparer.StoredForm(LocalPathResolver.GetPath(true, Host, HostType, vm, null)) + "/";
                foreach (PlanHistory.File file in History.GetFiles().Where(f => f.HistoryPath.StartsWith(folder, StringComparison.Ordinal)))
                {
                    deleteItems.AddRange(task.GetVersionsToDelete(file, plan == null || !plan.RetentionDeleteLastVersion));
                }
            }
        }
    }
}
