using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Thrown when the Hyper-V feature needed to boot-check a restored image is not enabled.
    /// </summary>
    public class HyperVNotEnabledException : Exception
    {
        public HyperVNotEnabledException(string message) : base(message)
        {
        }
    }
}
