/*
 * Lists the stored Exchange file versions that the plan's retention rule would delete. The
 * constructor only keeps its arguments; all work happens in GetDeleteItems. That method builds a
 * RetentionTask from the policy, account and mutex, and takes from the history database only the
 * files under this host's Exchange data path. It asks the task which versions of each file to
 * delete. The result is a finished list, so the caller gets no deferred query over the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Finds the stored Exchange backups of the plan's databases that the retention policy deletes.</summary>
    internal class ScanForExchange : RetentionRequest
    {
        private readonly string hostName;
        private readonly List<Database> databases;
        private readonly RetentionPolicy policy;
        private readonly HistoryDatabase counter;
        private readonly AccountContext account;
        private readonly Mutex countersMutex;

        public ScanForExchange(string hostName, IEnumerable<Database> databases, RetentionPolicy policy,
            HistoryDatabase counter, AccountContext account, Mutex countersMutex)
        {
            this.hostName = hostName;
            // Copies the sequence into a list, so the caller's sequence is read once, here.
            this.databases = new List<Database>(databases);
            this.policy = policy;
            this.counter = counter;
            this.account = account;
            this.countersMutex = countersMutex;
        }

        /// <summary>The plan's retention rule (RetentionTask) over the stored files of this host's Exchange backups.</summary>
        public override IEnumerable<BrowseItem> GetDeleteItems()
        {
            var retention = new RetentionTask((SettingsBase)policy, (HistoryComparer)account, countersMutex);
            // The path is turned into a rooted, slash-separated prefix, so a result like a\b
            // becomes /a/b/. The trailing slash keeps a sibling folder whose name only begins with
            // the same text from matching.
            string root = "/" + ExchangeHistoryPaths.ConstructDataFileHistoryPath(true, hostName, null, null, null).Replace('\\', '/') + "/";
            // The prefix match is ordinal, so case counts. ToList runs the whole scan now, while
            // the mutex and account passed in are still current.
            return counter.GetFiles().Where(f => f.HistoryPath.StartsWith(root, StringComparison.Ordinal))
                .SelectMany(f => retention.GetVersionsToDelete(f, true)).ToList();
        }
    }
}
