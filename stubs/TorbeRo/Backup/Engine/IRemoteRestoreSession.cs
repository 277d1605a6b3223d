// Stand-in for the remote-restore helper VM: the session that starts, polls and ends a restore run on the helper VM.
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    public interface IRemoteRestoreSession
    {
        /// <summary>Starts a disk image restore on a new helper VM.</summary>
        RemoteExecParams StartRemoteRestore();

        bool IsInstanceAlive(RemoteExecParams execParams);

        /// <summary>The status of the restore on the VM; null while it cannot be read.</summary>
        PlanStatus GetPreciseRestoreStatus(RemoteExecParams execParams);

        /// <summary>Seconds between two status polls of a disk image restore.</summary>
        int GetDelay();

        void StopRestore(RemoteExecParams execParams);

        /// <summary>Puts the instance back as it was before a cancelled restore.</summary>
        void RevertInstance(RemoteExecParams execParams);

        void CompleteRestore(RemoteExecParams execParams);

        /// <summary>Starts a helper VM for a file-level restore.</summary>
        RemoteExecParams CreateRemoteExecVm();

        bool IsVmAvailable(RemoteExecParams execParams);

        /// <summary>The status of the file-level restore on the VM; null when it is not running.</summary>
        PlanStatus GetStatus(RemoteExecParams execParams);

        /// <summary>Seconds between two status polls of a file-level restore.</summary>
        int StatusCheckInterval();

        void StopBackup(RemoteExecParams execParams);

        void DeleteRemoteExecVm(RemoteExecParams execParams);

        void KillRemoteRestoreVm(RemoteExecParams execParams);
    }
}
