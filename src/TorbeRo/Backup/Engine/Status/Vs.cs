using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Progress of a machine snapshot on the host; A() is the text shown as the plan status.
    /// </summary>
    public class Vs : EventArgs
    {
        private readonly string description;

        public Vs(string description)
        {
            this.description = description;
        }

        public string A()
        {
            return description;
        }
    }
}
