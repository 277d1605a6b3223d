// Stand-in for the Google Compute Engine API: the machine types of a zone are read from machineTypes/<zone>.xml (an array of GceMachineType) in the GceFolder setting's folder; none when it is missing.
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine.Status
{
    public class GceComputeClient
    {
        public IEnumerable<GceMachineType> GetVMSizeList(string zone, RunCancelToken cancel)
        {
            string path = Path.Combine(EngineSettings.Instance.GceFolder, "machineTypes", zone + ".xml");
            return File.Exists(path) ? SerializeHelper<GceMachineType[]>.FromText(File.ReadAllText(path)) : new GceMachineType[0];
        }
    }
}
