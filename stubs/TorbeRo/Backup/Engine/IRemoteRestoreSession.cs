// Stand-in for the remote-restore helper VM: skeleton only in this phase (members still to be written).
namespace TorbeRo.Backup.Engine
{
    public interface IRemoteRestoreSession
    {
    }
}
