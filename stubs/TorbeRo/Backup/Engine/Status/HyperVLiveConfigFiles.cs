// Stand-in for the live configuration files of a Hyper-V machine in the host folder.
using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine.Status
{
    public class HyperVLiveConfigFiles : HyperVConfigFileSet
    {
        public HyperVLiveConfigFiles(string[] configFiles, string vmName, ICancelable cancel) : base(configFiles)
        {
            VmName = vmName;
            Cancel = cancel;
        }

        public string VmName { get; private set; }

        public ICancelable Cancel { get; private set; }
    }
}
