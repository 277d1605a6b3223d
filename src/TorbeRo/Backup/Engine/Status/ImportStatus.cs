/*
 * Eight import states in alphabetical order; the default value, 0, is Canceled, not Created.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum ImportStatus
    {
        Canceled,
        Completed,
        Created,
        InDownload,
        InUpload,
        ManuallyCompleted,
        Pending,
        Stopped
    }
}
