namespace TorbeRo.Backup.Engine
{
    public class RemoteRestoreContext
    {
    }
}
