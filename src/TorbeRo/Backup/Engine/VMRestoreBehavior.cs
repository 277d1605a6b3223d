/*
 * Restore option that chooses between RenameNew and ReplaceExisting.
 */
namespace TorbeRo.Backup.Engine
{
    public enum VMRestoreBehavior
    {
        RenameNew,
        ReplaceExisting
    }
}
