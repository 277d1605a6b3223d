using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The backup history of one SQL Server instance: the history of each of its databases, by
    /// database name (compared case-insensitively, as SQL Server does).
    /// </summary>
    public class InstanceHistory
    {
        private readonly Dictionary<string, DatabaseHistory> databases;

        public InstanceHistory(IDictionary<string, DatabaseHistory> databases)
        {
            this.databases = new Dictionary<string, DatabaseHistory>(databases ?? new Dictionary<string, DatabaseHistory>(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The history of the named database, or null when it has none.</summary>
        public DatabaseHistory GetDatabaseHistory(string databaseName)
        {
            DatabaseHistory history;
            return databaseName != null && databases.TryGetValue(databaseName, out history) ? history : null;
        }
    }
}
