using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A storage command run by a CommandQueue (copy, delete...).</summary>
    public abstract class QueuedCommand
    {
        public CommandArgs EventArgs { get; private set; }

        public void SetEventArgs(CommandArgs args)
        {
            EventArgs = args;
        }

        /// <summary>Runs the command; returns a short description of what was done.</summary>
        public abstract string Execute();
    }
}
