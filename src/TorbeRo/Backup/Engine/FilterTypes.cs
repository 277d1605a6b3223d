/*
 * Filter kinds; Include is zero, the value of an unset field.
 */
namespace TorbeRo.Backup.Engine
{
    public enum FilterTypes
    {
        Include,
        Exclude,
        IncludeOnly
    }
}
