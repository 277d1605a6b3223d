namespace TorbeRo.Backup.Engine.WebService
{
    /// <summary>
    /// Backup type of a SQL Server database in a web-service notification. Callers use two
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
