/// <summary>The kind of job a runner does, as reported in notifications.</summary>
public enum PlanTypes
{
    Windows,
    Restore,
    ConsistencyCheck
}
