using System;
using System.Collections.Generic;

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
    }
}
