// Stand-in for collecting the Hyper-V host's event log after a failed machine backup: the host folder keeps no event log, so only the failure window is traced.
using System;
using System.Diagnostics;

namespace TorbeRo.Backup.Engine.Status
{
    public static class HyperVHostEvents
    {
        public static void Collect(DateTime since)
        {
            Trace.TraceWarning("Hyper-V host events since {0:u} are not collected by the host stand-in.", since);
        }
    }
}
