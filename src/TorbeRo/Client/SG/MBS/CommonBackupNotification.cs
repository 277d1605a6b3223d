namespace TorbeRo.Client.SG.MBS
{
    /// <summary>
    /// Sent when a run finishes, whatever the plan kind.
    /// </summary>
    public class CommonBackupNotification : BackupNotificationBase
    {
    }
}
