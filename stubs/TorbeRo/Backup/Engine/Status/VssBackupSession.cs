// Stand-in for a Hyper-V shadow-copy (VSS) backup session: lists a machine's files in the host folder and reads them from a copy taken at snapshot time.
using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A shadow-copy session over Hyper-V machines. A(vm) lists the machine's files on the host,
    /// A(files) the components that hold them, a(vm) the files as seen in the snapshot.
    /// </summary>
    public class VssBackupSession : BackupServiceHost
    {
        public List<string> A(Bax vm)
        {
            throw new NotImplementedException();
        }

        public HashSet<string> A(List<string> files)
        {
            throw new NotImplementedException();
        }

        public List<string> a(Bax vm)
        {
            throw new NotImplementedException();
        }
    }
}
