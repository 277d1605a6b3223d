using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A folder of a stored ESXi snapshot's file tree.
    /// </summary>
    public class VmFolder
    {
        public VmFolder()
        {
            Folders = new List<VmFolder>();
            Files = new List<IVmFile>();
        }

        public string Name { get; set; }

        public List<VmFolder> Folders { get; private set; }

        public List<IVmFile> Files { get; private set; }
    }
}
