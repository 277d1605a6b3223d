using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The request log of the process (obfuscated name). A() is the single instance; b() a copy of
    /// the counts by kind of request.
    /// </summary>
    public class za
    {
        private static readonly za instance = new za();
        private readonly Dictionary<string, RequestCount> counts = new Dictionary<string, RequestCount>();

        private za()
        {
        }

        public static za A()
        {
            return instance;
        }

        public Dictionary<string, RequestCount> b()
        {
            lock (counts)
            {
                return new Dictionary<string, RequestCount>(counts);
            }
        }
    }
}
