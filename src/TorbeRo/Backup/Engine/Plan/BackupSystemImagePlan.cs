/*
 * Settings for a system image backup plan: target path and target, the subjects to back up, the
 * image kind and upload options. The constructor starts BackupSubjects as an empty list.
 */
using System.Collections.Generic;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Windows image backup plan.
    /// </summary>
    public class BackupSystemImagePlan : BaseBackupPlan
    {
        public BackupSystemImagePlan()
        {
            BackupSubjects = new List<string>();
        }

        public string InstanceName { get; set; }

        public string TargetPath { get; set; }

        public string BackupTarget { get; set; }

        public List<string> BackupSubjects { get; set; }

        public SystemImageBackupKinds SystemImageBackupKind { get; set; }

        public bool UseDifferentialUpload { get; set; }

        public bool RemoveFilesFromTarget { get; set; }

        public IEnumerable<string> GetBackupSubjects()
        {
            // BackupSubjects has a public setter and can be set to null; this getter then gives
            // callers an empty list instead.
            return BackupSubjects ?? new List<string>();
        }
    }
}
