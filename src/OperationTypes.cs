public enum OperationTypes
{
    All,
    ApplyVM,
    Backup,
    BackupPostAction,
    BackupPreAction,
    ConsistencyCheck,
    DedupStatistics,
    Delete,
    Download,
    RansomwareFileFound,
    Restore,
    Restored,
    Upload,
    VMwarePlanning
}
