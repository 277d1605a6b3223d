using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The description of one PostgreSQL backup, stored as an XML file with it.</summary>
    public class PostgreSQLBackupData
    {
        public PostgreSQLBackupData()
        {
            Files = new List<PostgreSQLFile>();
            EmptyFolderNames = new List<string>();
        }

        public bool Compressed { get; set; }

        public bool Encrypted { get; set; }

        public DateTime CreateDateUTC { get; set; }

        public string DedupDatabaseName { get; set; }

        /// <summary>Content of the data directory's PG_VERSION file.</summary>
        public string PgVersionShareString { get; set; }

        /// <summary>Version of the program that made the backup.</summary>
        [XmlIgnore]
        public Version BackupVersion { get; set; }

        [XmlElement("BackupVersion")]
        public string BackupVersionText
        {
            get { return BackupVersion == null ? null : BackupVersion.ToString(); }
            set { BackupVersion = string.IsNullOrEmpty(value) ? null : new Version(value); }
        }

        public List<string> EmptyFolderNames { get; set; }

        public List<PostgreSQLFile> Files { get; set; }

        public long CompressedSize { get; set; }

        public long OriginalSize { get; set; }
    }
}
