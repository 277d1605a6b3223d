using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A fatal condition reported by <see cref="FatalEventSource"/>; the runner ends the run on it.</summary>
    public class FatalEventArgs : EventArgs
    {
        public FatalEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
