/*
 * Two outcomes; Complete is 0, so an unset status reads as Complete.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum OracleProcessStatus
    {
        Complete,
        CompleteWithErrors
    }
}
