using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    public class OutOfSpaceWarnings
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Free space, in percent of the drive, at or below which a warning is given.
        /// </summary>
        public int Threshold { get; set; }

        /// <summary>Destination folders left out of the check.</summary>
        public List<string> Excluded { get; set; }
    }
}
