// Stand-in for a Hyper-V shadow-copy (VSS) backup session: lists a machine's files in the host folder and reads them from a copy taken at snapshot time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A shadow-copy session over Hyper-V machines. GetVmFiles lists the machine's files on the host,
    /// GetComponents the components that hold them, GetSnapshotFiles the files as seen in the snapshot.
    /// </summary>
    public class VssBackupSession : BackupServiceHost
    {
        public List<string> GetVmFiles(HyperVVirtualMachine vm)
        {
            return Directory.GetFiles(HyperVHostSession.GetVmFolder(vm.GetKey()), "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToList();
        }

        /// <summary>The components are the machines' folders.</summary>
        public HashSet<string> GetComponents(List<string> files)
        {
            return new HashSet<string>(files.Select(f => Path.GetDirectoryName(f)));
        }

        public List<string> GetSnapshotFiles(HyperVVirtualMachine vm)
        {
            return GetVmFiles(vm).Select(f => GetSnapshotPath(f, null)).Where(File.Exists).ToList();
        }
    }
}
