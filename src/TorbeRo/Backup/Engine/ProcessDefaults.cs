using System.Net;

namespace TorbeRo.Backup.Engine
{
    public static class ProcessDefaults
    {
        /// <summary>Parallel transfers need more than the default two connections per host.</summary>
        public static void Apply()
        {
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.Expect100Continue = false;
        }
    }
}
