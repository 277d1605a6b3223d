/*
 * Describes one stored virtual machine backup: the host, vCenter and OS family, and whether the
 * data was compressed or encrypted, on top of the base machine name and creation date.
 */
using System;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class VMBackupData : BaseVMBackupData
    {
        public VMBackupData()
        {
        }

        /// <summary>
        /// Sets only the two base fields, and the other properties keep their defaults until they
        /// are assigned.
        /// </summary>
        public VMBackupData(string machineName, DateTime createDateUtc)
        {
            MachineName = machineName;
            CreateDateUTC = createDateUtc;
        }

        public string HostName { get; set; }

        public bool Compressed { get; set; }

        public bool Encrypted { get; set; }

        public string VCenter { get; set; }

        public string OsFamily { get; set; }
    }
}
