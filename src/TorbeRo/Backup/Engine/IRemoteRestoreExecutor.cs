namespace TorbeRo.Backup.Engine
{
    public interface IRemoteRestoreExecutor
    {
    }
}
