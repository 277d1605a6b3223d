using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>One stored file of a PostgreSQL backup.</summary>
    public class PostgreSQLFile
    {
        public long DatabaseID { get; set; }

        public DateTime DateModifiedUTC { get; set; }

        public string HistoryPath { get; set; }
    }
}
