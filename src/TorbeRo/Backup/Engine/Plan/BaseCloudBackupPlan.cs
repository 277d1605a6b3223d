namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Copies the backups of one storage account (SourceConnectionID) to the plan's destination.
    /// </summary>
    public class BaseCloudBackupPlan : Plan
    {
        public string SourceConnectionID { get; set; }

        public string DecryptionPassword { get; set; }
    }
}
