using System;
using System.Xml;
using System.Xml.Serialization;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// When a plan runs. NextRunTime and StopAfter are stored values (null: none).
    /// </summary>
    public class PlanSchedule
    {
        public bool Enabled { get; set; }

        public RecurType RecurType { get; set; }

        public DateTime? NextRunTime { get; set; }

        [XmlIgnore]
        public TimeSpan? StopAfter { get; set; }

        /// <summary>The plan file's form of the TimeSpan above (xs:duration, e.g. PT30M): XmlSerializer reads no TimeSpan.</summary>
        [XmlElement("StopAfter")]
        public string StopAfterValue { get { return StopAfter.HasValue ? XmlConvert.ToString(StopAfter.Value) : null; } set { StopAfter = XmlConvert.ToTimeSpan(value); } }
    }
}
