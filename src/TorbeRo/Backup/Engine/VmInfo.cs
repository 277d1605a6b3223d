using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A backed-up machine with its stored versions (restore points). GetVersion looks up the
    /// newest version not later than the given time.
    /// </summary>
    public class VmInfo
    {
        public VmInfo(string name)
        {
            Name = name;
            Versions = new List<BrowserItem>();
        }

        public string Name { get; private set; }

        public List<BrowserItem> Versions { get; private set; }

        public BrowserItem GetVersion(DateTime pointInTime)
        {
            return Versions.Where(v => v.Version <= pointInTime).OrderByDescending(v => v.Version).FirstOrDefault();
        }
    }
}
