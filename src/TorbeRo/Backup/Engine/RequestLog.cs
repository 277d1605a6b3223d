using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The request log of the process. GetInstance() is the single instance; GetCounts() a copy of
    /// the counts by kind of request.
    /// </summary>
    public class RequestLog
    {
        private static readonly RequestLog instance = new RequestLog();
        private readonly Dictionary<string, RequestCount> counts = new Dictionary<string, RequestCount>();

        private RequestLog()
        {
        }

        public static RequestLog GetInstance()
        {
            return instance;
        }

        public Dictionary<string, RequestCount> GetCounts()
        {
            lock (counts)
            {
                return new Dictionary<string, RequestCount>(counts);
            }
        }
    }
}
