namespace TorbeRo.Backup.Engine.Plan
{
    public enum BackupDiskImagePlan
    {
        BackupVolumeMode
    }
}
