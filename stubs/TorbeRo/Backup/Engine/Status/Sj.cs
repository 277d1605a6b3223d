// Stand-in for reading a Hyper-V machine's snapshot settings from its configuration files in the host folder.
using System;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The snapshot settings of one machine as its files (rh) record them; A() is null when the
    /// files hold none.
    /// </summary>
    public class Sj
    {
        private readonly rh source;
        private readonly string vmName;
        private readonly ICancelable cancel;

        public Sj(rh source, string vmName, ICancelable cancel)
        {
            this.source = source;
            this.vmName = vmName;
            this.cancel = cancel;
        }

        public HyperVSnapshotConfig A()
        {
            throw new NotImplementedException();
        }
    }
}
