using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status.Error;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The front of the plan store (loading, listing, removing plans and naming their files) and
    /// the licence checks of a run, which the licence server decides. A plan is the file
    /// plans/&lt;id&gt;.xml of the settings folder, written by XmlSerializer for the plan's class: the
    /// root element names the class.
    /// </summary>
    public static class LicenseValidator
    {
        private static string PlansFolder
        {
            get { return Path.Combine(EngineSettings.DefaultSettingsFolder, "plans"); }
        }

        public static BasePlan LoadPlan(string planId)
        {
            string file = Path.Combine(PlansFolder, planId + ".xml");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException(string.Format("Plan {0} is not defined: {1} does not exist.", planId, file), file);
            }
            return ReadPlan(file);
        }

        /// <summary>All plans of the settings folder.</summary>
        public static IEnumerable<BasePlan> F()
        {
            if (!Directory.Exists(PlansFolder))
            {
                return new BasePlan[0];
            }
            return Directory.GetFiles(PlansFolder, "*.xml").Select(ReadPlan).ToList();
        }

        public static void RemovePlan(BasePlan plan)
        {
            File.Delete(GetSettingsFile(plan));
        }

        public static string GetPlanLogFileName(BasePlan plan)
        {
            return Path.Combine(EngineSettings.DefaultSettingsFolder, "logs", plan.ID + ".log");
        }

        /// <summary>The local file holding the plan's settings.</summary>
        public static string GetSettingsFile(BasePlan plan)
        {
            return Path.Combine(PlansFolder, plan.ID + ".xml");
        }

        /// <summary>The name the plan's settings file is stored under in the backup storage.</summary>
        public static string A(BasePlan plan)
        {
            return "plans/" + plan.ID + ".xml";
        }

        private static BasePlan ReadPlan(string file)
        {
            using (XmlReader reader = XmlReader.Create(file))
            {
                reader.MoveToContent();
                string root = reader.LocalName;
                Type type = typeof(BasePlan).Assembly.GetTypes().FirstOrDefault(t => t.Name == root && typeof(BasePlan).IsAssignableFrom(t) && !t.IsAbstract);
                if (type == null)
                {
                    throw new InvalidDataException(string.Format("{0}: {1} is not a plan class.", file, root));
                }
                return (BasePlan)new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static void MarkAsOptionsHasBeenChangedOnExecuting(BasePlan plan, bool changed)
        {
            throw new NotImplementedException();
        }

        /// <summary>Asks the licence server for the run; a refusal is logged and saved as the plan's FAILED status.</summary>
        public static bool IsAllowed(BasePlan plan)
        {
            string message;
            if (LicenseServer.Request("run plan " + plan.Name, out message))
            {
                return true;
            }
            Logger.Error(message);
            var status = new PlanStatus(plan.ID) { Error = new LicenseError(message), Description = message };
            status.SetEngineMode();
            status.Save(ExecutionStatus.FAILED);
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
