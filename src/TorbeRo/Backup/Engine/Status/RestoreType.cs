/*
 * Lists the three restore kinds: Bmr, Recovery and Restore.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum RestoreType
    {
        Bmr,
        Recovery,
        Restore
    }
}
