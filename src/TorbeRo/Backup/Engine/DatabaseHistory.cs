using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The backup chains of one database: FullHistory as stored in the destination, ShortHistory as
    /// recorded locally (versions made but maybe not uploaded yet).
    /// </summary>
    public class DatabaseHistory
    {
        public DatabaseHistory(string databaseName)
        {
            DatabaseName = databaseName;
            FullHistory = new List<HistoryEntry>();
            ShortHistory = new List<HistoryEntry>();
        }

        public string DatabaseName { get; private set; }

        public List<HistoryEntry> FullHistory { get; private set; }

        public List<HistoryEntry> ShortHistory { get; private set; }

        /// <summary>Reads both histories from the destination and the local history database.</summary>
        public void LoadHistory()
        {
            throw new NotImplementedException();
        }
    }
}
