using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The time a path was last backed up; DateTime.MaxValue when unknown.</summary>
    public class TimestampState
    {
        public TimestampState(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; set; }
    }
}
