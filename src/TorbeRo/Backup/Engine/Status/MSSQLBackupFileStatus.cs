namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Where a SQL Server backup file of the history stands. MSSQLServer: made by the server and
    /// recorded locally, not yet uploaded.
    /// </summary>
    public enum MSSQLBackupFileStatus
    {
        MSSQLServer,
        Uploaded
    }
}
