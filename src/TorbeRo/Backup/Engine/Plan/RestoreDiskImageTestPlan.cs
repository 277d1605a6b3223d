using System;
using System.Xml;
using System.Xml.Serialization;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Restores the stored disks to a temporary machine and checks that it boots.
    /// </summary>
    public class RestoreDiskImageTestPlan : RestoreDiskImagePlan
    {
        public DiskInfoCommunication[] DiskInfo { get; set; }

        [XmlIgnore]
        public TimeSpan CheckTime { get; set; }

        /// <summary>The plan file's form of the TimeSpan above (xs:duration, e.g. PT30M): XmlSerializer reads no TimeSpan.</summary>
        [XmlElement("CheckTime")]
        public string CheckTimeValue { get { return XmlConvert.ToString(CheckTime); } set { CheckTime = XmlConvert.ToTimeSpan(value); } }

        [XmlIgnore]
        public TimeSpan FrameRate { get; set; }

        [XmlElement("FrameRate")]
        public string FrameRateValue { get { return XmlConvert.ToString(FrameRate); } set { FrameRate = XmlConvert.ToTimeSpan(value); } }

        public bool InteractiveMode { get; set; }

        public string VmName { get; set; }

        /// <summary>
        /// The configured name, or one made from the plan id.
        /// </summary>
        public string GetVmName()
        {
            return string.IsNullOrEmpty(VmName) ? "RestoreTest_" + ID.ToString("N") : VmName;
        }
    }
}
