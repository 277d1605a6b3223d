using System;

namespace TorbeRo.Backup.Engine.DiskImage
{
    /// <summary>
    /// An error that ends a disk-image job.
    /// </summary>
    public class DiskImageFatalException : Exception
    {
        public DiskImageFatalException(string message)
            : base(message)
        {
        }
    }
}
