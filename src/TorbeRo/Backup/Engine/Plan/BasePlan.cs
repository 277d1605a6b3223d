namespace TorbeRo.Backup.Engine.Plan
{
    public class BasePlan : SettingsBase
    {
    }
}
