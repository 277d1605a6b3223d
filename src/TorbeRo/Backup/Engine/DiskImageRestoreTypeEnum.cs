namespace TorbeRo.Backup.Engine
{
    public enum DiskImageRestoreTypeEnum
    {
        DIRECT_UPLOAD,
        RESTORE_TO_DIRECTORY,
        RestoreToAzureVM,
        RestoreToGoogleVM
    }
}
