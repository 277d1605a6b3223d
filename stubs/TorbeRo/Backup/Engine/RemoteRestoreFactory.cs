// Stand-in for the remote-restore helper VM: makes the session for a plan; a disk image restore and an EC2 instance restore get a helper VM over a local folder (HelperVmSession).
using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    public static class RemoteRestoreFactory
    {
        public static IRemoteRestoreSession Create(BaseRestorePlan plan, RemoteRestoreContext context)
        {
            if (plan is RestoreDiskImagePlanBase || plan is CloudVMRestoreEC2Plan)
            {
                return new HelperVmSession(plan as RestoreDiskImagePlanBase, context);
            }
            throw new NotImplementedException();
        }
    }
}
