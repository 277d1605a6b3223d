// Stand-in for the Google Compute Engine API: lists the machine types of a zone; the local-folder GCE is still to be written.
using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    public class GceComputeClient
    {
        public IEnumerable<GceMachineType> GetVMSizeList(string zone, abh cancel)
        {
            throw new NotImplementedException();
        }
    }
}
