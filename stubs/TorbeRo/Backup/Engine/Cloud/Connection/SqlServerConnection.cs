// Stand-in for a SQL Server instance client: an instance is the folder <DataFolder>/<instance name>, each database one <name>.mdf file in it.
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
        public static string DataFolder { get; set; }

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

        public Version GetVersion()
        {
            throw new NotImplementedException();
        }

        public string GetEdition()
        {
            throw new NotImplementedException();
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
