// Stand-in for the physical disk enumerator: will list the disk image files of the disks folder as the machine's disks; the listing waits for the disk stand-in's design.
using System;
using System.Collections.Generic;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Lists the machine's disks.</summary>
    public class PC
    {
        public List<DiskInfoCommunication> A(ICancelable cancel)
        {
            throw new NotImplementedException();
        }
    }
}
