using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Whether a deleted item is to be logged (obfuscated name): one that was deleted.</summary>
    public static class Uz
    {
        public static bool A(BackupItem item)
        {
            return item != null && item.GetStatus() == OperationStatus.Success;
        }
    }
}
