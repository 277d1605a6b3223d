/*
 * Lists the kinds of usage report; Restore is the only one defined.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum ReportType
    {
        Restore
    }
}
