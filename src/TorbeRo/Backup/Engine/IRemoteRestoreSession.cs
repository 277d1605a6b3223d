namespace TorbeRo.Backup.Engine
{
    public interface IRemoteRestoreSession
    {
    }
}
