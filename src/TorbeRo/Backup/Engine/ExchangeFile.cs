using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>One stored file of an Exchange database backup (data file, log or metadata).</summary>
    public class ExchangeFile
    {
        public DateTime DateModifiedUTC { get; set; }

        public string HistoryPath { get; set; }

        public bool IsDatabaseFile { get; set; }
    }
}
