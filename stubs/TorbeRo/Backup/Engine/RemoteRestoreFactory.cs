// Stand-in for the remote-restore helper VM: makes the session for a plan; the local-folder helper VM is still to be written.
using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    public static class RemoteRestoreFactory
    {
        public static IRemoteRestoreSession Create(BaseRestorePlan plan, RemoteRestoreContext context)
        {
            throw new NotImplementedException();
        }
    }
}
