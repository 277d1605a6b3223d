using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>New bandwidth limits pushed for a plan while it runs.</summary>
    public class BandwidthChangedEventArgs : System.EventArgs
    {
        private readonly BandwidthPlanSettings settings;

        public BandwidthChangedEventArgs(BandwidthPlanSettings settings)
        {
            this.settings = settings;
        }

        public BandwidthPlanSettings GetSettings()
        {
            return settings;
        }
    }
}
