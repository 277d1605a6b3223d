// Stand-in for a shadow-copy (VSS) writer request: names the component a snapshot set covers.
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// One component requested in a shadow-copy snapshot set.
    /// </summary>
    public abstract class VssComponentRequest
    {
        protected VssComponentRequest(string componentName)
        {
            ComponentName = componentName;
        }

        public string ComponentName { get; private set; }
    }
}
