using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One stored file of a virtual machine backup version.
    /// </summary>
    public class VMFile
    {
        public long FileVersionID { get; set; }

        public DateTime DateModifiedUTC { get; set; }

        public string HistoryPath { get; set; }

        public long OriginalSize { get; set; }

        public long Size { get; set; }

        public bool IsFull { get; set; }

        public VMFileType VMFileType { get; set; }
    }
}
