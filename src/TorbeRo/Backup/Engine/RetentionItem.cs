using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A version marked deleted whose purge waits for the retention delay.
    /// </summary>
    public class RetentionItem
    {
        public RetentionItem(string path, long size, DateTime deletedDateUtc)
        {
            Path = path;
            Size = size;
            DeletedDateUtc = deletedDateUtc;
        }

        public string Path { get; private set; }

        public long Size { get; private set; }

        public DateTime DeletedDateUtc { get; private set; }

        public string GetPath()
        {
            return Path;
        }

        public long GetSize()
        {
            return Size;
        }

        /// <summary>
        /// Whole days left before the purge, given the delay in days.
        /// </summary>
        public int DaysLeft(int delayDays)
        {
            return delayDays - (int)(DateTime.UtcNow - DeletedDateUtc).TotalDays;
        }
    }
}
