using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A message from the upload machinery to the running job.</summary>
    public class ProcessEventArgs : EventArgs
    {
        private readonly bool _critical;

        public ProcessEventArgs(string message, bool critical)
        {
            Message = message;
            _critical = critical;
        }

        public string Message { get; private set; }

        public bool IsCriticalError()
        {
            return _critical;
        }
    }
}
