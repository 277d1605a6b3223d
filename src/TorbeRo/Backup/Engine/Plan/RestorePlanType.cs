/*
 * The kinds of data a restore plan handles, from files and databases to disk images and virtual
 * machines.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public enum RestorePlanType
    {
        Dedup,
        DiskImage,
        Esx,
        Exchange,
        Files,
        LinuxLvm,
        PostgreSQL,
        SqlServer,
        SystemState,
        VM,
        WindowsHyperV,
        WindowsImage,
        WindowsImageSoftware
    }
}
