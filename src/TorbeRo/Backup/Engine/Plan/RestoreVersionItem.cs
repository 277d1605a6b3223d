using System;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// One file version picked for restore: the file and the modify date of the version.
    /// </summary>
    public class RestoreVersionItem
    {
        public string Path { get; set; }

        public DateTime ModifyDate { get; set; }
    }
}
