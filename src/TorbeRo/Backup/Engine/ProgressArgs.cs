using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Progress of a long operation: a description, a percentage and a cancel request.</summary>
    public class ProgressArgs : EventArgs
    {
        private readonly string _description;
        private readonly int _progress;
        private bool _cancel;

        public ProgressArgs(string description, int progress)
        {
            _description = description;
            _progress = progress;
        }

        public string GetDescription()
        {
            return _description;
        }

        public int GetProgress()
        {
            return _progress;
        }

        /// <summary>Asks the operation to stop.</summary>
        public void SetCancelRequested(bool cancel)
        {
            _cancel = cancel;
        }

        public bool IsCancelRequested
        {
            get { return _cancel; }
        }
    }
}
