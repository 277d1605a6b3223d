// Stand-in for an Oracle database connection with its backup destination: a local destination folder plus the settings of the database the RMAN stand-in works on.
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class OracleDatabaseConnection : FileSystemConnection
    {
        private OracleDatabaseSettings databaseSettings;

        public OracleDatabaseConnection()
        {
            DatabaseSettings = new OracleDatabaseSettings();
        }

        public string DatabaseName { get; set; }

        /// <summary>The Oracle DBID of the database.</summary>
        public long DatabaseID { get; set; }

        /// <summary>The database; its Storage is this account, the device RMAN writes backup sets to.</summary>
        public OracleDatabaseSettings DatabaseSettings
        {
            get { return databaseSettings; }
            set
            {
                databaseSettings = value;
                value.Storage = this;
            }
        }
    }
}
