using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Bandwidth settings and flags of the running plans, held in this process. Saving a plan's
    /// settings tells the bandwidth-changed handlers; A() is the number of registered plans.
    /// </summary>
    public static class BandwidthMonitor
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, BandwidthPlanSettings> plans = new Dictionary<string, BandwidthPlanSettings>();
        private static readonly Dictionary<Guid, PlanFlag> flags = new Dictionary<Guid, PlanFlag>();
        private static EventHandler<BandwidthChangedEventArgs> bandwidthChanged;
        private static EventHandler<Td> planFlagChanged;
        private static EventHandler<PlanFlagEventArgs> planFlagEventChanged;

        public static BandwidthPlanSettings RegisterPlan(BandwidthPlanSettings settings)
        {
            lock (sync)
            {
                plans[settings.PlanId] = settings;
            }
            return settings;
        }

        public static void UnregisterPlan(string planId)
        {
            lock (sync)
            {
                plans.Remove(planId);
            }
        }

        public static void SavePlanSettings(BandwidthPlanSettings settings)
        {
            EventHandler<BandwidthChangedEventArgs> handlers;
            lock (sync)
            {
                plans[settings.PlanId] = settings;
                handlers = bandwidthChanged;
            }
            if (handlers != null)
            {
                handlers(null, new BandwidthChangedEventArgs(settings));
            }
        }

        public static void AddBandwidthChangedHandler(EventHandler<BandwidthChangedEventArgs> handler)
        {
            lock (sync)
            {
                bandwidthChanged += handler;
            }
        }

        public static void RemoveBandwidthChangedHandler(EventHandler<BandwidthChangedEventArgs> handler)
        {
            lock (sync)
            {
                bandwidthChanged -= handler;
            }
        }

        /// <summary>Records the flag of a running plan.</summary>
        public static void A(PlanFlag flag)
        {
            lock (sync)
            {
                flags[flag.PlanID] = flag;
            }
        }

        public static void A(EventHandler<Td> handler)
        {
            lock (sync)
            {
                planFlagChanged += handler;
            }
        }

        public static void AddPlanFlagChangedHandler(EventHandler<PlanFlagEventArgs> handler)
        {
            lock (sync)
            {
                planFlagEventChanged += handler;
            }
        }

        public static int A()
        {
            lock (sync)
            {
                return plans.Count;
            }
        }

        public static void Publish(StatusMessageEvent message)
        {
            Logger.Debug(message.Message);
        }
    }
}
