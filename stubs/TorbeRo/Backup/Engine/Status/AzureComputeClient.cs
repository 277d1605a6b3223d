// Stand-in for the Azure compute API: lists the virtual machine sizes of a location; the local-folder Azure is still to be written.
using System;

namespace TorbeRo.Backup.Engine.Status
{
    public class AzureComputeClient
    {
        public AzureVMSizeList GetVMSizeList(string location, abh cancel)
        {
            throw new NotImplementedException();
        }
    }
}
