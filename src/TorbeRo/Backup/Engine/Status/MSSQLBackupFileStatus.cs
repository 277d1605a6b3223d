namespace TorbeRo.Backup.Engine.Status
{
    public enum MSSQLBackupFileStatus
    {
        MSSQLServer
    }
}
