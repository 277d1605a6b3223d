using System;
using System.IO;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Utils
{
    /// <summary>
    /// A local metadata or data file about to be uploaded: its size and times.
    /// </summary>
    public class BackupMetadataFile : ChangeDateSetter
    {
        public BackupMetadataFile(string path)
            : base(path)
        {
        }

        public long Length
        {
            get { return new FileInfo(FilePath).Length; }
        }

        public void SetDate(DateTime time)
        {
            SetFileUtcTimes(time);
        }
    }
}
