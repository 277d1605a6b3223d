/*
 * Plain settings for a database backup plan: the instance, which databases to include, connection
 * and login fields, and verify and copy options. All members are public get/set auto-properties,
 * so the plan loads like any other plan. The constructor starts Databases as an empty list, so a
 * new plan has a list rather than null.
 */
using System.Collections.Generic;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// SQL Server backup plan.
    /// </summary>
    public class BackupDatabasePlan : BaseBackupPlan
    {
        public BackupDatabasePlan()
        {
            Databases = new List<string>();
        }

        public string InstanceName { get; set; }

        public DatabaseSelectionType DatabaseSelectionType { get; set; }

        public List<string> Databases { get; set; }

        public bool SecureConnection { get; set; }

        public bool WindowsAuthentication { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool Verify { get; set; }

        public bool CopyOnly { get; set; }

        public string CopyFullToAnotherLocation { get; set; }
    }
}
