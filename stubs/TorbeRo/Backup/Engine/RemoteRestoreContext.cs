// Stand-in for the remote-restore helper VM: what a session needs from the engine (its cancellation).
namespace TorbeRo.Backup.Engine
{
    public class RemoteRestoreContext
    {
        public RemoteRestoreContext(abh cancel)
        {
            Cancel = cancel;
        }

        public abh Cancel { get; private set; }
    }
}
