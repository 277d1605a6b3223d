using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The front of the plan store (loading, listing, removing plans and naming their files) and
    /// the licence checks of a run, which the licence server decides.
    /// </summary>
    public static class LicenseValidator
    {
        public static BasePlan LoadPlan(string planId)
        {
            throw new NotImplementedException();
        }

        /// <summary>All plans of the settings folder.</summary>
        public static IEnumerable<BasePlan> F()
        {
            throw new NotImplementedException();
        }

        public static void RemovePlan(BasePlan plan)
        {
            throw new NotImplementedException();
        }

        public static string GetPlanLogFileName(BasePlan plan)
        {
            throw new NotImplementedException();
        }

        /// <summary>The local file holding the plan's settings.</summary>
        public static string GetSettingsFile(BasePlan plan)
        {
            throw new NotImplementedException();
        }

        /// <summary>The name the plan's settings file is stored under in the backup storage.</summary>
        public static string A(BasePlan plan)
        {
            throw new NotImplementedException();
        }

        public static void MarkAsOptionsHasBeenChangedOnExecuting(BasePlan plan, bool changed)
        {
            throw new NotImplementedException();
        }

        public static bool IsAllowed(BasePlan plan)
        {
            string message;
            if (LicenseServer.Request("run plan " + plan.Name, out message))
            {
                return true;
            }
            Logger.Error(message);
            return false;
        }

        public static bool A(out string message)
        {
            return LicenseServer.Request("back up virtual machines", out message);
        }

        /// <summary>
        /// Checks the processor sockets of the hosts whose machines the plan backs up against the
        /// licence and returns their number; throws when the licence does not cover them.
        /// </summary>
        public static int Validate(BasePlan plan, Dictionary<string, int> socketCounts, Dictionary<string, string> vmHosts)
        {
            int total = vmHosts.Values.Distinct(StringComparer.OrdinalIgnoreCase)
                .Sum(host => socketCounts.ContainsKey(host) ? socketCounts[host] : 0);
            string message;
            if (!LicenseServer.Request(string.Format("back up virtual machines on {0} processor sockets", total), out message))
            {
                throw new Exception(message);
            }
            return total;
        }

        /// <summary>Takes one licensed use for the plan's run; throws when the licence grants none.</summary>
        public static void AcquireUsage(BasePlan plan, bool wait)
        {
            string message;
            if (!LicenseServer.Request("use a licence for plan " + plan.Name, out message))
            {
                throw new Exception(message);
            }
        }

        /// <summary>Gives back the use taken by AcquireUsage; none is held when it was refused.</summary>
        public static void ReleaseUsage(BasePlan plan)
        {
        }
    }
}
