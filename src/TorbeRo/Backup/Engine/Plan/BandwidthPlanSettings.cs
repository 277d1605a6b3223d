namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// What the bandwidth monitor knows of a running plan.
    /// </summary>
    public class BandwidthPlanSettings
    {
        public string PlanId { get; set; }

        public PlanConnectionType PlanConnectionType { get; set; }
    }
}
