using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Background work started during a run (obfuscated name). A() is the single instance; C()
    /// waits until the work still running has finished, so counters read afterwards are final.
    /// </summary>
    public class afP
    {
        private static readonly afP instance = new afP();
        private readonly List<Task> tasks = new List<Task>();

        private afP()
        {
        }

        public static afP A()
        {
            return instance;
        }

        public void C()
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
