namespace TorbeRo.Backup.Engine
{
    public class RemoteExecParams
    {
    }
}
