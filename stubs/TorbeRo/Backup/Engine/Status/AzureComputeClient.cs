// Stand-in for the Azure compute API: the virtual machine sizes of a location are read from sizes/<location>.xml (an AzureVMSizeList) in the AzureFolder setting's folder; none when it is missing.
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine.Status
{
    public class AzureComputeClient
    {
        public AzureVMSizeList GetVMSizeList(string location, RunCancelToken cancel)
        {
            string path = Path.Combine(EngineSettings.Instance.AzureFolder, "sizes", location + ".xml");
            return File.Exists(path) ? SerializeHelper<AzureVMSizeList>.FromText(File.ReadAllText(path)) : new AzureVMSizeList { value = new List<AzureVMSize>() };
        }
    }
}
