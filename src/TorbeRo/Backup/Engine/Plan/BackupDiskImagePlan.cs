namespace TorbeRo.Backup.Engine.Plan
{
    public class BackupDiskImagePlan : BaseBackupPlan
    {
    }
}
