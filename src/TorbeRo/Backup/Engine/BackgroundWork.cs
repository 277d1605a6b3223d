using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Background work started during a run. GetInstance() is the single instance; WaitAll()
    /// waits until the work still running has finished, so counters read afterwards are final.
    /// </summary>
    public class BackgroundWork
    {
        private static readonly BackgroundWork instance = new BackgroundWork();
        private readonly List<Task> tasks = new List<Task>();

        private BackgroundWork()
        {
        }

        public static BackgroundWork GetInstance()
        {
            return instance;
        }

        public void WaitAll()
        {
            Task[] pending;
            lock (tasks)
            {
                pending = tasks.ToArray();
                tasks.Clear();
            }
            Task.WaitAll(pending);
        }
    }
}
