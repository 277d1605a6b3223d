// Stand-in for the remote-restore helper VM: the parameters of a helper VM run, kept per plan as remote/<planId>.xml in the settings folder so a rerun can find the VM again.
using System.IO;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    public class RemoteExecParams
    {
        public string InstanceId { get; set; }

        private static string FileName(BasePlan plan)
        {
            return Path.Combine(EngineSettings.DefaultSettingsFolder, "remote", plan.ID + ".xml");
        }

        /// <summary>The parameters saved for the plan; null when none are saved.</summary>
        public static RemoteExecParams GetRemoteExecuteParams(BasePlan plan)
        {
            return File.Exists(FileName(plan)) ? SerializeHelper<RemoteExecParams>.FromText(File.ReadAllText(FileName(plan))) : null;
        }

        public void SaveRemoteExecuteParams(BasePlan plan)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName(plan)));
            SerializeHelper<RemoteExecParams>.ToXml(FileName(plan), this);
        }

        public static void DeleteRemoteExecParams(BasePlan plan)
        {
            File.Delete(FileName(plan));
        }
    }
}
