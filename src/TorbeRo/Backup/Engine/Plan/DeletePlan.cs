namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// What happens to a restore plan after it stopped. Keep (0) is the default.
    /// </summary>
    public enum DeletePlan
    {
        Keep = 0,
        ClearStatus
    }
}
