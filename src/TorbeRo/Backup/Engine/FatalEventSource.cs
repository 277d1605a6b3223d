using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The process-wide source of fatal events. GetInstance() is the single instance;
    /// AddHandler subscribes a handler.
    /// </summary>
    public class FatalEventSource
    {
        private static readonly FatalEventSource instance = new FatalEventSource();
        private EventHandler<FatalEventArgs> fatal;

        private FatalEventSource()
        {
        }

        public static FatalEventSource GetInstance()
        {
            return instance;
        }

        public void AddHandler(EventHandler<FatalEventArgs> handler)
        {
            fatal += handler;
        }
    }
}
