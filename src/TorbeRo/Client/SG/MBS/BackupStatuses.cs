namespace TorbeRo.Client.SG.MBS
{
    public enum BackupStatuses
    {
        Failed,
        Interrupted,
        Succeeded,
        Success,
        Warning
    }
}
