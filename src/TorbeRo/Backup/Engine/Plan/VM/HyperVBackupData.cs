/*
 * Backup record of one Hyper-V machine: host name, compression and encryption flags, and snapshot
 * settings. The two-argument constructor fills the inherited machine name and UTC creation date.
 */
using System;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class HyperVBackupData : BaseVMBackupData
    {
        public HyperVBackupData()
        {
        }

        public HyperVBackupData(string machineName, DateTime createDateUtc)
        {
            MachineName = machineName;
            CreateDateUTC = createDateUtc;
        }

        public string HostName { get; set; }

        public bool Compressed { get; set; }

        public bool Encrypted { get; set; }

        public HyperVSnapshotConfig Snapshots { get; set; }
    }
}
