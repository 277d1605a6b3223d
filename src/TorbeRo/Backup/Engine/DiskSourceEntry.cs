using System;
using DiscUtils.Streams;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A named disk whose restored content is opened as a stream on demand.
    /// </summary>
    public class DiskSourceEntry
    {
        private readonly string name;
        private readonly IDiskContent content;

        public DiskSourceEntry(string name, IDiskContent content)
        {
            this.name = name;
            this.content = content;
        }

        public string GetName()
        {
            return name;
        }

        public SparseStream OpenStream(CancellationState cancellation, CacheControlMode cacheControl, Action<string> waitIfPaused)
        {
            return content.Content;
        }
    }
}
