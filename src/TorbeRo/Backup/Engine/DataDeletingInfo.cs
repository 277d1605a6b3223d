using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The period (UTC) in which the management service deletes data, as returned at plan start.
    /// </summary>
    public class DataDeletingInfo
    {
        public DateTime? StartDate { get; set; }

        public DateTime? FinishDate { get; set; }
    }
}
