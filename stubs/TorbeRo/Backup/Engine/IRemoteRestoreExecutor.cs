// Stand-in for the remote-restore helper VM: a session that restores files from EC2 snapshots with a local copy plan.
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    public interface IRemoteRestoreExecutor
    {
        void SetSnapshots(List<CloudVMBackupEC2SnapshotData> snapshots);

        void SetPlan(TorbeRo.Backup.Engine.Plan.Plan plan);
    }
}
