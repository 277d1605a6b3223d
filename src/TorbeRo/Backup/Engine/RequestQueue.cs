using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The file requests a file backup run collects while it walks the selected paths; the run's
    /// uploader takes them from here. Start() begins a new run's list.
    /// </summary>
    public static class RequestQueue
    {
        private static readonly object Sync = new object();
        private static readonly List<IFileRequest> Requests = new List<IFileRequest>();

        public static void Start()
        {
            lock (Sync)
            {
                Requests.Clear();
            }
        }

        public static void Add(IFileRequest request, bool isNew)
        {
            lock (Sync)
            {
                Requests.Add(request);
            }
        }

        /// <summary>Takes every queued request, leaving the queue empty.</summary>
        public static List<IFileRequest> TakeAll()
        {
            lock (Sync)
            {
                List<IFileRequest> all = new List<IFileRequest>(Requests);
                Requests.Clear();
                return all;
            }
        }
    }
}
