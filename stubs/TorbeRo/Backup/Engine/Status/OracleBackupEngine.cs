// Stand-in for Oracle RMAN: will back up, restore and purge a database kept as a folder of data files under the folder OracleDatabaseSettings names.
using System;

namespace TorbeRo.Backup.Engine.Status
{
    public class OracleBackupEngine
    {
        public OracleBackupResult StartBackup(OracleDatabaseSettings settings, OracleBackupOptions options,
            OperationContext context, abh cancel)
        {
            throw new NotImplementedException();
        }

        /// <summary>Deletes the backups the database's own retention policy marks obsolete.</summary>
        public void StartDeleteObsolete(OracleDatabaseSettings settings, RetentionPolicy2 policy, abh cancel)
        {
            throw new NotImplementedException();
        }

        public void Restore(OracleDatabaseSettings settings, OracleRestoreStatus restore, abh cancel)
        {
            throw new NotImplementedException();
        }
    }
}
