using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Finds the Exchange transaction-log files of a folder.</summary>
    public static class FileSearcher
    {
        /// <summary>Files of the folder (not its subfolders) matching any pattern, each once.</summary>
        public static IEnumerable<string> EnumerateFiles(string folder, IEnumerable<string> patterns)
        {
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<string>();
            }
            return patterns
                .SelectMany(p => Directory.EnumerateFiles(folder, p, SearchOption.TopDirectoryOnly))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Log, checkpoint and reserve-log patterns; Exchange 2003 keeps its reserve logs as
        /// res*.log, later versions as *.jrs.
        /// </summary>
        public static string[] GetPatternListByVersion(string exchangeVersion)
        {
            bool is2003 = !string.IsNullOrEmpty(exchangeVersion)
                && (exchangeVersion.Contains("2003") || exchangeVersion.StartsWith("6."));
            return is2003
                ? new[] { "E*.log", "E*.chk", "res*.log" }
                : new[] { "E*.log", "E*.chk", "E*.jrs" };
        }
    }
}
