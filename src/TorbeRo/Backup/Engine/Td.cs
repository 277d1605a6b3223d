using System;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A plan flag broadcast by the <see cref="BandwidthMonitor"/>; A() is the flag.</summary>
    public class Td : EventArgs
    {
        private readonly PlanFlag flag;

        public Td()
        {
        }

        public Td(PlanFlag flag)
        {
            this.flag = flag;
        }

        public PlanFlag A()
        {
            return flag;
        }
    }
}
