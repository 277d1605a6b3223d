namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The Google Compute Engine target of a restore plan.</summary>
    public class RestoreToGCEArgs
    {
        public enum GCERestoreTypeEnum
        {
            FullBackup,
            Snapshot,
            Instance
        }

        public GCERestoreTypeEnum GCERestoreType { get; set; }

        public OSType OSType { get; set; }

        public string Zone { get; set; }

        public string MachineType { get; set; }

        /// <summary>Where the drivers injected into a restored system disk are downloaded from.</summary>
        public string DriversUrl { get; set; }

        public string InstanceNameTag { get; set; }

        public string InstancePlanTag { get; set; }
    }
}
