namespace TorbeRo.Client.SG.MBS
{
    /// <summary>
    /// Backup type of a SQL Server database in a management-service notification. Callers use two
    /// spellings for the differential and log types; the short ones are aliases.
    /// </summary>
    public enum SQLBackupType
    {
        Full,
        Differential,
        LogTransaction,
        Diff = Differential,
        Log = LogTransaction
    }
}
