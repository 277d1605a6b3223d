namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Which machines of a host a plan backs up. SelectedOnly and VMBackupSpecified are one value
    /// (2, as VmBackupTask tests it) under the callers' two names.
    /// </summary>
    public enum VMBackupTypes
    {
        All = 0,
        OnlyRunning = 1,
        SelectedOnly = 2,
        VMBackupSpecified = SelectedOnly
    }
}
