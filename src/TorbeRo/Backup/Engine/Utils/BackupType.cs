namespace TorbeRo.Backup.Engine.Utils
{
    /// <summary>
    /// Kind of a database backup. The upper-case and alternative spellings callers use are the
    /// same values, so a type chosen by the start switches compares equal in the engines.
    /// </summary>
    public enum BackupType
    {
        Full = 0,
        Differential = 1,
        LogTransaction = 2,
        FULL = Full,
        DIFFERENTIAL = Differential,
        Differencial = Differential,
        TLOG = LogTransaction,
        TransactionLog = LogTransaction
    }
}
