namespace TorbeRo.Backup.Engine.Plan
{
    public class PlanFlagEventArgs : System.EventArgs
    {
    }
}
