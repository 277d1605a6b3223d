using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Whether a deleted item is to be logged: one that was deleted.</summary>
    public static class DeletedItemLog
    {
        public static bool ShouldLog(BackupItem item)
        {
            return item != null && item.GetStatus() == OperationStatus.Success;
        }
    }
}
