using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The upload manager of a file backup run; also keeps the parent folder ids whose files a
    /// hybrid pass must schedule.
    /// </summary>
    public class ResultWriter : UploadQueue
    {
        public ResultWriter(Guid planId, HistoryDatabase counter, PlanStatus status, bool isHybrid)
            : base(planId, counter, status, isHybrid)
        {
            ListParentFileIDToSchedule = new List<int>();
        }

        public List<int> ListParentFileIDToSchedule { get; set; }
    }
}
