using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The table of contents of an archive bunch, stored as a plain file; the bunch is located at its name (a folder of the storage root).</summary>
    public class TocBunch : CloudPathRequest
    {
        public TocBunch(string name, DateTime startTime, bool isSimple, bool isFolder, string prefix, string suffix, UploadOptions packMode, object parameters)
            : base(name, name, isSimple, isFolder, prefix, suffix, packMode, parameters)
        {
            StartTime = startTime;
        }

        public DateTime StartTime { get; private set; }

        public string CloudFileName { get; set; }
    }
}
