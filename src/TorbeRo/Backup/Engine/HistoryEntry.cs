using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One backup chain of a database: a full backup (Date is its time) and the differential and
    /// log backups made on it.
    /// </summary>
    public class HistoryEntry
    {
        public HistoryEntry()
        {
            Versions = new List<BackupFileInfo>();
        }

        public DateTime Date { get; set; }

        public List<BackupFileInfo> Versions { get; private set; }
    }
}
