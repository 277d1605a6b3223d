namespace TorbeRo.Backup.Engine
{
    public enum DiskImageRestoreTypeEnum
    {
        // A plan naming no type restores to disks or a virtual disk file (DiskImageRestoreTask).
        DEFAULT,
        DIRECT_UPLOAD,
        RESTORE_TO_DIRECTORY,
        RestoreToAzureVM,
        RestoreToGoogleVM
    }
}
