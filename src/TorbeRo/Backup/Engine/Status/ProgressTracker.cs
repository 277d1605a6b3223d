using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The upload manager of a virtual machine backup run: the run's upload queue and counters
    /// (BackupSession3), committed explicitly after each machine.
    /// </summary>
    public class ProgressTracker : BackupSession3
    {
        public ProgressTracker(Guid planId, HistoryDatabase counter, PlanStatus status)
            : base(planId, counter, status)
        {
        }
    }
}
