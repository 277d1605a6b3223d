using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Metadata of one virtual machine backup, written as XML next to the machine's files and kept
    /// in the history database.
    /// </summary>
    public class BaseVMBackupData
    {
        public BaseVMBackupData()
        {
            Files = new List<VMFile>();
        }

        /// <summary>History database id of the backup.</summary>
        public long DBID { get; set; }

        public string MachineName { get; set; }

        public string HostName { get; set; }

        public DateTime CreateDateUTC { get; set; }

        public long OriginalSize { get; set; }

        public long CompressedSize { get; set; }

        /// <summary>The machine's configuration file text.</summary>
        public string VMConfig { get; set; }

        public List<VMFile> Files { get; set; }

        public void AddFile(VMFile file)
        {
            Files.Add(file);
        }
    }
}
