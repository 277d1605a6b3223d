/*
 * Three cache access levels; NotUsed, as value zero, is the default of an unset field.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public enum CacheAccessLevel
    {
        NotUsed,
        Prepared,
        ReadOnly
    }
}
