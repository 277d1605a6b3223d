using System;
using System.Net;

namespace TorbeRo.Backup.Engine
{
    public static class StartupInitializer
    {
        /// <summary>Runs from the program's folder and allows TLS 1.2 for outgoing connections.</summary>
        public static void Initialize()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
}
