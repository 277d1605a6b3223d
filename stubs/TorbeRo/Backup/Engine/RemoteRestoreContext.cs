// Stand-in for the remote-restore helper VM: what a session needs from the engine (its cancellation).
namespace TorbeRo.Backup.Engine
{
    public class RemoteRestoreContext
    {
        public RemoteRestoreContext(RunCancelToken cancel)
        {
            Cancel = cancel;
        }

        public RunCancelToken Cancel { get; private set; }
    }
}
