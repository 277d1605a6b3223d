using System;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Marks a plan as running, published to the bandwidth monitor; the requests set on it
    /// (pause, interrupt, a parallel job) reach the running engine through its change event.
    /// </summary>
    public class PlanFlag
    {
        public PlanFlag()
        {
        }

        public PlanFlag(Guid planId)
        {
            PlanID = planId;
        }

        public Guid PlanID { get; set; }

        public string PlanFolder { get; set; }

        public bool Paused { get; set; }

        public bool ForceInterrupt { get; set; }

        public bool InterruptBySchedule { get; set; }

        public bool RunParallelJob { get; set; }

        public string ParallelJobData { get; set; }
    }
}
