/*
 * Holds a one-way cancel flag: Cancel sets it under a lock and raises WasCancelled on the first
 * call only.
 */
using System;
using TorbeRo.Base.StreamImpl;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>A cancel flag: Cancel sets it once and raises WasCancelled.</summary>
    public class CancelableState : ICancelable
    {
        private readonly object sync = new object();
        /// <summary>
        /// Volatile, so Cancelled can read the flag without taking the lock.
        /// </summary>
        private volatile bool cancelled;

        public bool Cancelled
        {
            get { return cancelled; }
        }

        public event EventHandler WasCancelled;

        public void Cancel()
        {
            EventHandler handler;
            // The lock makes check-and-set atomic, so concurrent Cancel calls raise the event
            // once; handlers added after this copy never see it.
            lock (sync)
            {
                if (cancelled)
                {
                    return;
                }
                cancelled = true;
                handler = WasCancelled;
            }
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
