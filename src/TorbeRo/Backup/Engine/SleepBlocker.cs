using System;
using System.Runtime.InteropServices;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Keeps the machine from sleeping while a run lasts (created by <see cref="SleepPrevention"/>). On Windows
    /// it holds the thread's execution state; elsewhere there is nothing to hold.
    /// </summary>
    public sealed class SleepBlocker : IDisposable
    {
        private const uint EsContinuous = 0x80000000;
        private const uint EsSystemRequired = 0x00000001;
        private bool held;

        internal SleepBlocker()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                held = SetThreadExecutionState(EsContinuous | EsSystemRequired) != 0;
            }
        }

        public void Dispose()
        {
            if (held)
            {
                SetThreadExecutionState(EsContinuous);
                held = false;
            }
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);
    }
}
