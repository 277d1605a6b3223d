using System;

namespace TorbeRo.Backup.Engine.Utils
{
    /// <summary>
    /// Name of the computer the engine runs on.
    /// </summary>
    public static class HostNameProvider
    {
        public static string GetHostName()
        {
            return Environment.MachineName;
        }
    }
}
