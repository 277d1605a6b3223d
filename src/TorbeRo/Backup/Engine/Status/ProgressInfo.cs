/*
 * Holds a snapshot of an engine operation's byte and file counters. The constructor sets them
 * once, and outside code can only read them. The getters return those values, and
 * GetProcessedPercent derives a percentage from two of them.
 */
namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>A progress snapshot of an engine operation.</summary>
    public class ProgressInfo
    {
        public ProgressInfo(long processedSize, long totalSize, long uploadLength, int uploadedCount, int filesCount)
        {
            ProcessedSize = processedSize;
            TotalSize = totalSize;
            UploadLength = uploadLength;
            UploadedCount = uploadedCount;
            FilesCount = filesCount;
        }

        public long ProcessedSize { get; private set; }

        public long TotalSize { get; private set; }

        public long UploadLength { get; private set; }

        public int UploadedCount { get; private set; }

        public int FilesCount { get; private set; }

        public double GetProcessedPercent()
        {
            // A zero or negative total returns 0 rather than dividing by it. For example, 250
            // processed of a 1000 total gives 25.0.
            return TotalSize <= 0 ? 0 : ProcessedSize * 100.0 / TotalSize;
        }

        public long GetProcessedSize()
        {
            return ProcessedSize;
        }

        public long GetUploadLength()
        {
            return UploadLength;
        }

        public int GetUploadedCount()
        {
            return UploadedCount;
        }

        public int GetFilesCount()
        {
            return FilesCount;
        }
    }
}
