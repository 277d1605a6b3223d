/*
 * A single value, Undefined, which is also the type's default (0).
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum OSType
    {
        Undefined
    }
}
