namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// How a disk-image source reads its disks (BackupDiskImagePlan.StreamReadOption).
    /// </summary>
    public enum StreamReadOption
    {
        Default
    }
}
