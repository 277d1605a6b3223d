/*
 * Four backup kinds; Full, as value zero, is what an unset field holds.
 */
namespace TorbeRo.Backup.Engine
{
    public enum ORABackupType
    {
        Full,
        FullOffline,
        Export,
        RMAN
    }
}
