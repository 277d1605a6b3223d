// Stand-in for an Oracle database connection with its backup destination: a local destination folder plus the settings of the database the RMAN stand-in works on.
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class OracleDatabaseConnection : FileSystemConnection
    {
        public OracleDatabaseConnection()
        {
            DatabaseSettings = new OracleDatabaseSettings();
        }

        public string DatabaseName { get; set; }

        /// <summary>The Oracle DBID of the database.</summary>
        public long DatabaseID { get; set; }

        public OracleDatabaseSettings DatabaseSettings { get; set; }
    }
}
