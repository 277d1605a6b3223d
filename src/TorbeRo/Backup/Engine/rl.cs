namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The local licence of this installation (obfuscated name). A() is the single instance;
    /// IsAuthorizedToRun asks the licence server, which decides.
    /// </summary>
    public class rl
    {
        private static readonly rl instance = new rl();

        private rl()
        {
        }

        public static rl A()
        {
            return instance;
        }

        public bool IsAuthorizedToRun(bool silent, out string message, out bool isTrial)
        {
            isTrial = false;
            return LicenseServer.Request("run a plan", out message);
        }
    }
}
