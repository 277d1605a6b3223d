using System;
using System.Collections.Generic;
using System.Threading;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Finds the versions of a plan's history that its retention settings let go.
    /// </summary>
    public class RetentionTask : RetentionRequest
    {
        public RetentionTask(SettingsBase settings, HistoryComparer history, Mutex counters)
        {
            Settings = settings;
            History = history;
            Counters = counters;
        }

        public SettingsBase Settings { get; private set; }

        public HistoryComparer History { get; private set; }

        public Mutex Counters { get; private set; }

        public override IEnumerable<BrowseItem> GetDeleteItems()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<BrowseItem> GetVersionsToDelete(File file, bool keepLastVersion)
        {
            throw new NotImplementedException();
        }
    }
}
