// Stand-in for the Azure compute API data: the virtual machine sizes of a location.
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    public class AzureVMSizeList
    {
        public List<AzureVMSize> value { get; set; }
    }
}
