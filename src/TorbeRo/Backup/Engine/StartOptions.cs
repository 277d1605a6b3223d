/*
 * Holds a run's start mode, fixed at construction, and an optional GFS value set afterwards. Each
 * has two getters that return the same field.
 */
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>How a run was started: the start mode and, for a GFS job, its value.</summary>
    public class StartOptions
    {
        private readonly PlanStartMode mode;
        /// <summary>
        /// Null until SetGfsValue is called, and it can be replaced any number of times.
        /// </summary>
        private string gfsValue;

        /// <summary>
        /// With no argument the mode is UPDATE_BY_SCHEDULE.
        /// </summary>
        public StartOptions()
            : this(PlanStartMode.UPDATE_BY_SCHEDULE)
        {
        }

        public StartOptions(PlanStartMode mode)
        {
            this.mode = mode;
        }

        public PlanStartMode GetMode()
        {
            return mode;
        }

        public PlanStartMode A()
        {
            return mode;
        }

        public string GetGfsValue()
        {
            return gfsValue;
        }

        public string a()
        {
            return gfsValue;
        }

        public void SetGfsValue(string value)
        {
            gfsValue = value;
        }
    }
}
