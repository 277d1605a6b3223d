using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Process-wide request timing: GetRequestCount() the number of requests, GetTotalTime() their total time, GetEntries() one
    /// entry per kind of request, Clear() clears the statistics.
    /// </summary>
    public static class RequestTiming
    {
        private static readonly object sync = new object();
        private static readonly List<RequestStatistics> entries = new List<RequestStatistics>();

        public static int GetRequestCount()
        {
            lock (sync)
            {
                return entries.Sum(e => e.GetCount());
            }
        }

        public static TimeSpan GetTotalTime()
        {
            lock (sync)
            {
                return TimeSpan.FromSeconds(entries.Sum(e => e.GetAverageSeconds() * e.GetCount()));
            }
        }

        public static List<RequestStatistics> GetEntries()
        {
            lock (sync)
            {
                return entries.ToList();
            }
        }

        public static void Clear()
        {
            lock (sync)
            {
                entries.Clear();
            }
        }
    }
}
