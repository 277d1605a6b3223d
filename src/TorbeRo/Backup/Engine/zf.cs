using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The process-wide source of fatal events (obfuscated name). A() is the single instance;
    /// A(handler) subscribes a handler.
    /// </summary>
    public class zf
    {
        private static readonly zf instance = new zf();
        private EventHandler<zK> fatal;

        private zf()
        {
        }

        public static zf A()
        {
            return instance;
        }

        public void A(EventHandler<zK> handler)
        {
            fatal += handler;
        }
    }
}
