/*
 * Whether the reported plan runs on a schedule or in real time.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public enum PlanTypes
    {
        Scheduled,
        RealTime
    }
}
