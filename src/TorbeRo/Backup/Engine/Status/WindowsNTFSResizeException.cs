using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Raised when an NTFS volume cannot be shrunk to the requested size; carries the size asked
    /// for and where the MFT zone starts.
    /// </summary>
    public class WindowsNTFSResizeException : Exception
    {
        public WindowsNTFSResizeException(string message, long newSectorCount, long mftZoneStart)
            : base(message)
        {
            NewSectorCount = newSectorCount;
            MftZoneStart = mftZoneStart;
        }

        public long NewSectorCount { get; private set; }

        public long MftZoneStart { get; private set; }
    }
}
