/*
 * Enum with a single value, Total, which is 0 and so the default.
 */
namespace TorbeRo.Backup.Engine
{
    public enum SpaceLimitType
    {
        Total
    }
}
