// Stand-in for the remote-restore helper VM: the parameters of a helper VM run, kept per plan so a rerun can find the VM again.
using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    public class RemoteExecParams
    {
        public string InstanceId { get; set; }

        /// <summary>The parameters saved for the plan; null when none are saved.</summary>
        public static RemoteExecParams GetRemoteExecuteParams(BasePlan plan)
        {
            throw new NotImplementedException();
        }

        public void SaveRemoteExecuteParams(BasePlan plan)
        {
            throw new NotImplementedException();
        }

        public static void DeleteRemoteExecParams(BasePlan plan)
        {
            throw new NotImplementedException();
        }
    }
}
