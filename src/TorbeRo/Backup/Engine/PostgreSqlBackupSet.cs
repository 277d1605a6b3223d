using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>One stored PostgreSQL backup as a restore sees it.</summary>
    public class PostgreSqlBackupSet
    {
        public PostgreSqlBackupSet(PostgreSQLBackupData data)
        {
            Name = data.DedupDatabaseName;
            Version = ParseServerVersion(data.PgVersionShareString);
            CreateDateUTC = data.CreateDateUTC;
            Items = new List<PostgreSQLFile>(data.Files);
        }

        public string Name { get; private set; }

        /// <summary>The server version from PG_VERSION; null when it was not recorded.</summary>
        public Version Version { get; private set; }

        public DateTime CreateDateUTC { get; private set; }

        public List<PostgreSQLFile> Items { get; private set; }

        private static Version ParseServerVersion(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            string value = text.Trim();
            if (value.IndexOf('.') < 0)
            {
                value += ".0";
            }
            Version version;
            return Version.TryParse(value, out version) ? version : null;
        }
    }
}
