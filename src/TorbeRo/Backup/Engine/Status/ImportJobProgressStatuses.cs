/*
 * Two states of an import job: NotStarted is 0 and InProgress is 1.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum ImportJobProgressStatuses
    {
        NotStarted,
        InProgress
    }
}
