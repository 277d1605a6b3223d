using System.Collections.Generic;
using System.Linq;
using System.Text;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    /// <summary>
    /// Snapshot settings of one Hyper-V machine: when Enabled, the listed files are left out of
    /// the backup. Also records the machine's snapshots and the one running at backup time.
    /// </summary>
    public class HyperVSnapshotConfig
    {
        public HyperVSnapshotConfig()
        {
            ExcludedFiles = new List<string>();
            Snapshots = new List<HyperVSnapshot>();
        }

        public List<HyperVSnapshot> Snapshots { get; set; }

        public string RunningSnapshotId { get; set; }

        public string GetRunAtBackupTime()
        {
            return RunningSnapshotId;
        }

        public HyperVSnapshot FindSnapshot(string id)
        {
            return Snapshots.FirstOrDefault(snapshot => string.Equals(snapshot.Id, id, System.StringComparison.OrdinalIgnoreCase));
        }

        public bool Enabled { get; set; }

        public List<string> ExcludedFiles { get; set; }

        public string DumpConfig(string separator)
        {
            var text = new StringBuilder();
            text.Append("Enabled=").Append(Enabled);
            foreach (string file in ExcludedFiles)
            {
                text.Append(separator).Append(file);
            }
            return text.ToString();
        }

        public static List<string> PrepareExcludeFilter(HyperVSnapshotConfig config, IEnumerable<BlockUploadStreamFactory.TrackedBlockFile> blockFiles)
        {
            if (config == null || !config.Enabled || config.ExcludedFiles == null)
            {
                return new List<string>();
            }
            return new List<string>(config.ExcludedFiles);
        }

        /// <summary>
        /// Takes the enable state of the machine's local config; without one the plan's stays.
        /// </summary>
        public static void UpdateEnableStateByPlan(HyperVSnapshotConfig config, HyperVSnapshotConfig localConfig)
        {
            if (config != null && localConfig != null)
            {
                config.Enabled = localConfig.Enabled;
            }
        }
    }
}
