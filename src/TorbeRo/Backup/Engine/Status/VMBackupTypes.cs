namespace TorbeRo.Backup.Engine.Status
{
    public enum VMBackupTypes
    {
        All,
        OnlyRunning,
        SelectedOnly,
        VMBackupSpecified
    }
}
