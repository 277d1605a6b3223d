using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// An expected failure of one virtual machine's backup; its message becomes the run's error.
    /// </summary>
    public class VmBackupException : Exception
    {
        public VmBackupException(string message) : base(message)
        {
        }
    }
}
