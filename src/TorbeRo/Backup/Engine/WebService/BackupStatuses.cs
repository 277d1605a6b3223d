/*
 * Overall status of a reported run; Success and Succeeded differ.
 */
namespace TorbeRo.Backup.Engine.WebService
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
