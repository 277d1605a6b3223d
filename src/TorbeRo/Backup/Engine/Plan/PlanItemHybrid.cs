/*
 * Extends a plan item with the stored version data the hybrid copy pass works from: version ids,
 * stored and original sizes, modify time, encoding parameters, differential data and entropy.
 */
using System;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// A stored file version picked for the hybrid copy pass.
    /// </summary>
    public class PlanItemHybrid : PlanItem
    {
        public PlanItemHybrid()
        {
        }

        public PlanItemHybrid(string path) : base(path)
        {
        }

        public string HistoryPath { get; set; }

        public long IdFileVersion { get; set; }

        public long IdFileVersionHybrid { get; set; }

        public long FileSize { get; set; }

        public long OriginalSize { get; set; }

        public DateTime ModifiedDateTimeUTC { get; set; }

        public bool IsBroken { get; set; }

        public VersionPathInfo Parameters { get; set; }

        public int? DifferentialPageSize { get; set; }

        public long? DBDifferentialParentID { get; set; }

        /// <summary>
        /// Neither constructor sets this, so it stays null until assigned.
        /// </summary>
        public BasePlan Plan { get; set; }

        /// <summary>
        /// The nullable members here stay null until a value is assigned.
        /// </summary>
        public double? Entropy { get; set; }

        public bool IsRansomwareEncrypted { get; set; }

        public bool IsUse { get; set; }
    }
}
