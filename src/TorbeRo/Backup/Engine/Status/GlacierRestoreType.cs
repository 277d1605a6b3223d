/*
 * Restore types; numbering differs from GlacierRestoreTiers (Bulk is 0 here), so convert by name.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum GlacierRestoreType
    {
        Bulk,
        Expedited,
        OneTier,
        Standard
    }
}
