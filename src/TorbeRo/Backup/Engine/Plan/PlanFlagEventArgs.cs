namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// The readable name of the plan-flag broadcast (<see cref="Td"/>); deriving from it
    /// lets handlers written for Td subscribe to this event.
    /// </summary>
    public class PlanFlagEventArgs : Td
    {
    }
}
