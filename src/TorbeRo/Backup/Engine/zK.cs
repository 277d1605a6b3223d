using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A fatal condition reported by <see cref="zf"/>; the runner ends the run on it.</summary>
    public class zK : EventArgs
    {
        public zK(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
