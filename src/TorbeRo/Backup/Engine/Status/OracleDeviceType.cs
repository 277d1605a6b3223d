/*
 * A single value, DefaultDevice, which is also the type's default (0).
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum OracleDeviceType
    {
        DefaultDevice
    }
}
