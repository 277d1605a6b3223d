namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The host application of the engine: one per process (GetInstance(), Instance), whose
    /// settings and options (GetSettings(), GetOptions(), Settings, Options) are the same set.
    /// </summary>
    public class AppHost
    {
        private static readonly AppHost instance = new AppHost();
        private readonly AppHostSettings settings = new AppHostSettings();

        private AppHost()
        {
        }

        public static AppHost Instance
        {
            get { return instance; }
        }

        public AppHostSettings Settings
        {
            get { return settings; }
        }

        public AppHostSettings Options
        {
            get { return settings; }
        }

        public static AppHost GetInstance()
        {
            return instance;
        }

        public AppHostSettings GetSettings()
        {
            return settings;
        }

        public AppHostSettings GetOptions()
        {
            return settings;
        }
    }
}
