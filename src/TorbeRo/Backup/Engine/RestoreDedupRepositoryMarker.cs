/*
 * Records a plan's restore mode and last update time. The first overload reads the plan's existing
 * XML record if there is one, or starts a new one. It then stamps the mode and the current UTC
 * time and passes the record to the second overload, which writes it to the path built from the
 * plan id.
 */
using System;
using TorbeRo.Backup.Engine.Status;
using System.IO;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Keeps one ExecutionHistory file per plan in the "DedupRestores" folder of the common
    /// settings folder.
    /// </summary>
    public static class RestoreDedupRepositoryMarker
    {
        private static string GetPath(Guid planId)
        {
            return Path.Combine(EngineSettings.CommonSettingsFolder, "DedupRestores", planId.ToString() + ".xml");
        }

        public static ExecutionHistory AddOrUpdatePlanInfo(Guid planId, ExecutionStatus mode)
        {
            string path = GetPath(planId);
            ExecutionHistory history = null;
            if (File.Exists(path))
            {
                history = SerializeHelper<ExecutionHistory>.FromText(File.ReadAllText(path));
            }
            // Reached with null when no file exists or the read yields nothing, so a fresh record
            // keyed to this plan id is started.
            if (history == null)
            {
                history = new ExecutionHistory { PlanId = planId };
            }
            history.Mode = mode;
            history.LastUpdateDateUtc = DateTime.UtcNow;
            AddOrUpdatePlanInfo(history);
            return history;
        }

        public static void AddOrUpdatePlanInfo(ExecutionHistory history)
        {
            SerializeHelper<ExecutionHistory>.ToXml(GetPath(history.PlanId), history);
        }
    }
}
