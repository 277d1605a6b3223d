namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The settings the host application gives the engine; AdvancedOptions is the process-wide set.</summary>
    public class AppHostSettings
    {
        public AdvancedOptions AdvancedOptions
        {
            get { return TorbeRo.Backup.Engine.AdvancedOptions.Instance; }
        }
    }
}
