using System;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Marks a plan as running, published to the bandwidth monitor.
    /// </summary>
    public class PlanFlag
    {
        public PlanFlag()
        {
        }

        public PlanFlag(Guid planId)
        {
            PlanId = planId;
        }

        public Guid PlanId { get; set; }
    }
}
