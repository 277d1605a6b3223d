/*
 * Names three restore tiers; values follow declaration order, so Standard is 0.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum GlacierRestoreTiers
    {
        Standard,
        Expedited,
        Bulk
    }
}
