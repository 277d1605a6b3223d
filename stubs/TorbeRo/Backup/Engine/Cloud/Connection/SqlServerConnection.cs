// Stand-in for a SQL Server instance client: an instance is the folder <EngineSettings.SqlServerFolder>/<instance name>, each database one <name>.mdf file in it; a restore writes the file a backup chain rebuilds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class SqlServerConnection
    {
        public const string DatabaseFileExtension = ".mdf";

        public SqlServerConnection(string serverName)
        {
            ServerName = serverName;
        }

        /// <summary>The one setting of the stand-in: the folder holding one folder per instance.</summary>
        public static string DataFolder
        {
            get { return EngineSettings.Instance.SqlServerFolder; }
        }

        public string ServerName { get; private set; }

        public bool IsWindowsAuthentication { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public bool SecureConnection { get; private set; }

        /// <summary>The stand-in writes plain copies; the engine compresses on upload instead.</summary>
        public bool SupportsCompression
        {
            get { return false; }
        }

        public string InstanceFolder
        {
            get
            {
                if (string.IsNullOrEmpty(DataFolder))
                {
                    throw new InvalidOperationException("The SQL Server stand-in data folder is not set.");
                }
                string name = ServerName ?? string.Empty;
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    name = name.Replace(c, '_');
                }
                return Path.Combine(DataFolder, name);
            }
        }

        public void SetSecureConnection(bool secure)
        {
            SecureConnection = secure;
        }

        /// <summary>The stand-in's own assembly version.</summary>
        public Version GetVersion()
        {
            return typeof(SqlServerConnection).Assembly.GetName().Version;
        }

        public string GetEdition()
        {
            return "Stand-in over " + InstanceFolder;
        }

        /// <summary>Restores a chain of backup files (full first) as the database name of this instance.</summary>
        public void RestoreDatabase(string name, IEnumerable<string> backupFiles)
        {
            Directory.CreateDirectory(InstanceFolder);
            System.IO.File.WriteAllBytes(Path.Combine(InstanceFolder, name + DatabaseFileExtension), SqlDatabase.Restore(backupFiles));
        }

        public List<SqlDatabase> GetDatabases()
        {
            string folder = InstanceFolder;
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException(folder);
            }
            return Directory.GetFiles(folder, "*" + DatabaseFileExtension)
                .OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => new SqlDatabase(this, Path.GetFileNameWithoutExtension(p), p))
                .ToList();
        }
    }
}
