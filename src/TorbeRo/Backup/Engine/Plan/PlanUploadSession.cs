using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Upload session of a plan run (the hybrid copy pass uses it with isHybrid).
    /// </summary>
    public class PlanUploadSession : UploadQueue
    {
        public PlanUploadSession(Guid planId, HistoryDatabase counter, PlanStatus status, bool isHybrid)
            : base(planId, counter, status, isHybrid)
        {
        }
    }
}
