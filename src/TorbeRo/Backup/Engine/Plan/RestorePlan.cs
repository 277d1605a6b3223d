namespace TorbeRo.Backup.Engine.Plan
{
    public enum RestorePlan
    {
        Destination,
        DiskImageRestoreType,
        EncryptionPassword,
        HostName,
        HostType,
        Name,
        OnlyNewFiles,
        PointInTime,
        PointInTimeUTC,
        RenameExistingFilesBeforeOverride,
        RestoreDeletedFiles,
        RestoreFromPointInTime,
        RestoreToAzure,
        RestoreToGCE,
        RestoreToOriginalLocation,
        SkipExistingFiles,
        SkipLostRevisions,
        SnaphotId,
        UseBackupDate,
        VmName
    }
}
