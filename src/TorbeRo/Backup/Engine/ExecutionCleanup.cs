/*
 * One shared instance records memory and disk limits and a per-process temporary folder, then
 * deletes that folder recursively on D() or Complete(). A(long, long, string) must run first;
 * until then no folder is set and deletion does nothing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The memory manager's limits and temporary folder for a run. A(...) sets them; D() and
    /// Complete() delete the run's temporary folder (a subfolder named after the process id).
    /// </summary>
    public class ExecutionCleanup
    {
        private static readonly ExecutionCleanup instance = new ExecutionCleanup();
        private long maxMemoryUsage;
        private long maxDiskUsage;
        private string temporaryFolder;

        private ExecutionCleanup()
        {
        }

        public static ExecutionCleanup A()
        {
            return instance;
        }

        public static ExecutionCleanup GetInstance()
        {
            return instance;
        }

        public void A(long maxMemory, long maxDisk, string folder)
        {
            maxMemoryUsage = maxMemory;
            maxDiskUsage = maxDisk;
            // A null or empty folder falls back to the system temp path; for process id 4120 the
            // folder is <temp>\run-4120, so separate processes get separate folders.
            temporaryFolder = Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder,
                "run-" + Process.GetCurrentProcess().Id);
        }

        public void D()
        {
            DeleteTemporaryFolder();
        }

        public void Complete()
        {
            DeleteTemporaryFolder();
        }

        private void DeleteTemporaryFolder()
        {
            string folder = temporaryFolder;
            if (folder == null || !Directory.Exists(folder))
            {
                return;
            }
            try
            {
                Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                // The exception is logged as a warning and not rethrown, so a failed delete does
                // not reach the caller.
                Logger.Warn("Cannot delete the temporary folder " + folder, ex);
            }
        }
    }
}
