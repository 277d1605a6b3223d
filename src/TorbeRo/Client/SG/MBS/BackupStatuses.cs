/*
 * Overall run status carried in the BackupStatus field of every notification.
 */
namespace TorbeRo.Client.SG.MBS
{
    public enum BackupStatuses
    {
        Success,
        Succeeded,
        Warning,
        Failed,
        Interrupted
    }
}
