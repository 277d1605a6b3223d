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
            EmptyFolderNames = new List<string>(data.EmptyFolderNames);
        }

        public string Name { get; private set; }

        /// <summary>The server version from PG_VERSION; null when it was not recorded.</summary>
        public Version Version { get; private set; }

        public DateTime CreateDateUTC { get; private set; }

        public List<PostgreSQLFile> Items { get; private set; }

        /// <summary>Folders stored empty, relative to the data directory (backslashes).</summary>
        public List<string> EmptyFolderNames { get; private set; }

        /// <summary>Makes the empty folders of the backup under the restored data directory.</summary>
        public void CreateEmptyFolders(string destination)
        {
            foreach (string folder in EmptyFolderNames)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(destination, folder.TrimEnd('\\').Replace('\\', System.IO.Path.DirectorySeparatorChar)));
            }
        }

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
