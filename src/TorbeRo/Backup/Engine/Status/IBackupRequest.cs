namespace TorbeRo.Backup.Engine.Status
{
    public interface IBackupRequest
    {
    }
}
