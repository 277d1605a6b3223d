using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A set of history paths chosen for restore from one comparer's history.
    /// </summary>
    public class PathSelection
    {
        public PathSelection(HistoryComparer comparer)
        {
            Comparer = comparer;
            Paths = new List<string>();
        }

        public HistoryComparer Comparer { get; private set; }

        public List<string> Paths { get; private set; }
    }
}
