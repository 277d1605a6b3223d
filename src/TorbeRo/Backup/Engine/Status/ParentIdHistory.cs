using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The parent folder ids an uploader met; a hybrid pass schedules their files.</summary>
    public class ParentIdHistory
    {
        private readonly List<int> parentIds = new List<int>();

        public List<int> GetParentIds()
        {
            return parentIds;
        }
    }
}
