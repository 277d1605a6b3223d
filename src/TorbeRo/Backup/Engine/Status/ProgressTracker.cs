using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The upload manager of a virtual machine backup run: the run's upload queue and counters
    /// (UploadQueue), committed explicitly after each machine.
    /// </summary>
    public class ProgressTracker : UploadQueue
    {
        public ProgressTracker(Guid planId, HistoryDatabase counter, PlanStatus status)
            : base(planId, counter, status)
        {
        }
    }
}
