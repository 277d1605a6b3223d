using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>Which files of the selected folders an uploader takes, by mask.</summary>
    public class BackupFileFilter
    {
        public BackupFileFilter()
        {
            FilterType = FilterTypes.Exclude;
            Masks = new List<string>();
        }

        public FilterTypes FilterType { get; set; }

        public List<string> Masks { get; private set; }
    }
}
