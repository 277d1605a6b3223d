// Stand-in for the remote-restore helper VM: makes the session for a plan; a disk image restore gets a helper VM over a local folder (HelperVmSession).
using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    public static class RemoteRestoreFactory
    {
        public static IRemoteRestoreSession Create(BaseRestorePlan plan, RemoteRestoreContext context)
        {
            if (plan is RestoreDiskImagePlanBase)
            {
                return new HelperVmSession((RestoreDiskImagePlanBase)plan, context);
            }
            throw new NotImplementedException();
        }
    }
}
