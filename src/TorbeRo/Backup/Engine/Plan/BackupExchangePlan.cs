/*
 * Settings for a backup plan that holds lists of databases and storage groups, plus a provider id
 * and a version string. The constructor creates both lists empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Exchange backup plan.
    /// </summary>
    public class BackupExchangePlan : BaseBackupPlan
    {
        public BackupExchangePlan()
        {
            Databases = new List<Database>();
            StorageGroups = new List<StorageGroup>();
        }

        public List<Database> Databases { get; set; }

        public List<StorageGroup> StorageGroups { get; set; }

        public Guid VSSProviderID { get; set; }

        public string ExchangeVersion { get; set; }

        public StorageGroup GetStorageGroupByName(string name)
        {
            // The name match ignores case and compares ordinally. The first match wins, no match
            // returns null, and a null StorageGroups list throws.
            return StorageGroups.FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
