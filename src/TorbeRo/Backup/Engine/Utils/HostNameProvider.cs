using System;

namespace TorbeRo.Backup.Engine.Utils
{
    /// <summary>
    /// Name of the computer the engine runs on. GetHostName and B are one value.
    /// </summary>
    public static class HostNameProvider
    {
        public static string GetHostName()
        {
            return Environment.MachineName;
        }

        public static string B()
        {
            return GetHostName();
        }
    }
}
