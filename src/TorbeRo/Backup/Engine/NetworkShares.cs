/*
 * Keeps one process-wide list of network share credentials, and SetShares swaps in a new list
 * under a lock.
 */
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The network shares known to the run; SetShares replaces the list.</summary>
    public static class NetworkShares
    {
        private static readonly object sync = new object();
        private static List<NetworkCredentialsSettings> shares = new List<NetworkCredentialsSettings>();

        public static void SetShares(IEnumerable<NetworkCredentialsSettings> list)
        {
            lock (sync)
            {
                // A null argument gives an empty list. The items are copied into a new list, so
                // later changes to the caller's collection leave the stored list alone.
                shares = new List<NetworkCredentialsSettings>(list ?? new NetworkCredentialsSettings[0]);
            }
        }
    }
}
