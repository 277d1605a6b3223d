/*
 * Runs the file retention rules over system-image backups by wrapping a RetentionTask.
 * GetDeleteItems builds a new task from the policy (as settings) and the context (as a
 * HistoryComparer), passes on this request's cancel token, and returns that task's delete list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Retention search over system-image backups of one kind.
    /// </summary>
    public class RetentionListBuilder : RetentionRequest
    {
        public RetentionListBuilder(RetentionPolicy policy, HistoryDatabase database, AccountContext context, SystemImageBackupKinds kind, Mutex counters)
        {
            Policy = policy;
            Database = database;
            Context = context;
            Kind = kind;
            Counters = counters;
        }

        public RetentionPolicy Policy { get; private set; }

        public HistoryDatabase Database { get; private set; }

        public AccountContext Context { get; private set; }

        public SystemImageBackupKinds Kind { get; private set; }

        public Mutex Counters { get; private set; }

        /// <summary>The image files' versions the plan's retention settings let go (as for files).</summary>
        public override IEnumerable<BrowseItem> GetDeleteItems()
        {
            // A Policy that is not a SettingsBase reaches the task as null, so the task finds
            // nothing; a Context that is not a HistoryComparer throws InvalidCastException.
            RetentionTask task = new RetentionTask(Policy as SettingsBase, (HistoryComparer)Context, Counters);
            // The token must be set before the list is read, because the task checks it between
            // files while it enumerates.
            task.SetCancelable(CancelToken);
            return task.GetDeleteItems();
        }
    }
}
