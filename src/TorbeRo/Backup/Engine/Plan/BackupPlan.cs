using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Common base of the SQL Server restore plans (database and database files).
    /// </summary>
    public class BackupPlan : BaseRestorePlan
    {
        public BackupPlan()
        {
            Databases = new List<RestoreDatabase>();
        }

        /// <summary>The instance whose backups are restored.</summary>
        public string InstanceName { get; set; }

        public List<RestoreDatabase> Databases { get; set; }

        /// <summary>Where a database files plan puts the backup files.</summary>
        public string TargetFolder { get; set; }

        /// <summary>Name of each restored backup file (DatabaseEntry.ResolveName); empty: the mangled name.</summary>
        public string NameTemplate { get; set; }
    }
}
