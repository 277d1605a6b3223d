using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Copies of settings files made to be uploaded with a backup (obfuscated name): A(plan, ...)
    /// the plan's settings, A(excludedPlans) the engine settings without the listed plans, D()
    /// deletes the copies made.
    /// </summary>
    public static class uG
    {
        private static readonly List<string> copies = new List<string>();

        /// <summary>A temporary copy of the plan's settings file, with passwords removed when asked.</summary>
        public static string A(BasePlan plan, bool removePasswords)
        {
            throw new NotImplementedException();
        }

        /// <summary>A temporary copy of the engine settings without the given plans; null when there are none.</summary>
        public static string A(List<Guid> excludedPlans)
        {
            throw new NotImplementedException();
        }

        public static void D()
        {
            string[] files;
            lock (copies)
            {
                files = copies.ToArray();
                copies.Clear();
            }
            foreach (string file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Cannot delete the settings copy " + file, ex);
                }
            }
        }
    }
}
