/*
 * Two job states; the default value, 0, is Completed, not Expired.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum JobProgressStatus
    {
        Completed,
        Expired
    }
}
