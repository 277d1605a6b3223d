using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine.PlanHistory
{
    /// <summary>
    /// A file row of the history database with its versions.
    /// </summary>
    public class File
    {
        public File()
        {
            Versions = new List<FileVersion>();
        }

        public File(string historyPath)
            : this()
        {
            HistoryPath = historyPath;
        }

        public long DBId { get; set; }

        public string HistoryPath { get; set; }

        /// <summary>When the source file was found deleted; null while it exists.</summary>
        public System.DateTime? DeletedDateUTC { get; set; }

        public List<FileVersion> Versions { get; private set; }

        public FileVersion LastVersion
        {
            get { return Versions.OrderBy(v => v.ModifyDateUTC).LastOrDefault(); }
        }
    }
}
