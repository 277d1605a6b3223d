namespace TorbeRo.Backup.Engine.Utils.Report
{
    /// <summary>
    /// Kind of operation an OperationReport records. A caller casts 1 for a machine that was not
    /// found while planning, so VMwarePlanning is 1.
    /// </summary>
    public enum OperationTypes
    {
        All = 0,
        VMwarePlanning = 1,
        ApplyVM = 2,
        Backup = 3,
        BackupPostAction = 4,
        BackupPreAction = 5,
        ConsistencyCheck = 6,
        DedupStatistics = 7,
        Delete = 8,
        Download = 9,
        RansomwareFileFound = 10,
        Restore = 11,
        Restored = 12,
        Upload = 13
    }
}
