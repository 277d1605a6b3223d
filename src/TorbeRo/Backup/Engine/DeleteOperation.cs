namespace TorbeRo.Backup.Engine
{
    /// <summary>A queued delete of one stored backup version that retention found outdated.</summary>
    public class DeleteOperation : BackupItem
    {
    }
}
