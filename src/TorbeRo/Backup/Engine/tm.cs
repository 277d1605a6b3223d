using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Process-wide request timing: A() the number of requests, a() their total time, B() one
    /// entry per kind of request, i() clears the statistics.
    /// </summary>
    public static class tm
    {
        private static readonly object sync = new object();
        private static readonly List<Ua> entries = new List<Ua>();

        public static int A()
        {
            lock (sync)
            {
                return entries.Sum(e => e.A());
            }
        }

        public static TimeSpan a()
        {
            lock (sync)
            {
                return TimeSpan.FromSeconds(entries.Sum(e => e.a() * e.A()));
            }
        }

        public static List<Ua> B()
        {
            lock (sync)
            {
                return entries.ToList();
            }
        }

        public static void i()
        {
            lock (sync)
            {
                entries.Clear();
            }
        }
    }
}
