using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Automatic update. This engine does not update itself: A() starts no
    /// update and returns false, so the run goes on.
    /// </summary>
    public static class Tf
    {
        public static bool A(string buildUrl, PlanStatus status)
        {
            Logger.Info("An update is available at {0}; the engine does not install updates itself.", buildUrl);
            return false;
        }
    }
}
