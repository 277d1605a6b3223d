using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A stored archive (bunch) and its versions, oldest first.</summary>
    public class ArchiveInfo
    {
        private readonly List<ArchiveVersion> versions = new List<ArchiveVersion>();

        public ArchiveInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public List<ArchiveVersion> AsList()
        {
            return versions;
        }
    }
}
