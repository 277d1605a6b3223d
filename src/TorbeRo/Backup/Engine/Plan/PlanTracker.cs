namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Keeps the tracked plan and the last progress note of a run (the history database derives
    /// from it and may override both).
    /// </summary>
    public class PlanTracker
    {
        public BaseBackupPlan TrackedPlan { get; private set; }

        public string LastInfo { get; private set; }

        public virtual void UpdatePlan(BaseBackupPlan plan)
        {
            TrackedPlan = plan;
        }

        public virtual void SendInfo(string message)
        {
            LastInfo = message;
        }
    }
}
