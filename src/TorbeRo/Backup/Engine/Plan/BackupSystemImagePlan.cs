namespace TorbeRo.Backup.Engine.Plan
{
    public class BackupSystemImagePlan : BaseBackupPlan
    {
    }
}
