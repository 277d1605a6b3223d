using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A file whose change looks like ransomware encryption (renamed to an unusual extension).</summary>
    public class RansomwareEventArgs : EventArgs
    {
        public RansomwareEventArgs(long fileId, string fileName, string oldFileName)
        {
            FileId = fileId;
            FileName = fileName;
            OldFileName = oldFileName;
        }

        public long FileId { get; private set; }

        public string FileName { get; private set; }

        public string OldFileName { get; private set; }
    }
}
