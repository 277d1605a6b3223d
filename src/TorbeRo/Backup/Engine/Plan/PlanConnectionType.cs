/*
 * The three connection kinds a plan can be set to.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public enum PlanConnectionType
    {
        Cloud,
        Local,
        MBSStoragePlan
    }
}
