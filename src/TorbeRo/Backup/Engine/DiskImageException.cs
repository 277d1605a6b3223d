/*
 * An exception for disk-image errors, carrying only a message.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    public class DiskImageException : Exception
    {
        public DiskImageException(string message)
            : base(message)
        {
        }
    }
}
