// Stand-in for the physical disk enumerator: lists the disk image files of the disks folder as the machine's disks (through DiskInfoProvider).
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Lists the machine's disks.</summary>
    public class PC
    {
        public List<DiskInfoCommunication> A(ICancelable cancel)
        {
            return DiskInfoProvider.Instance.GetDisks().ToList();
        }
    }
}
