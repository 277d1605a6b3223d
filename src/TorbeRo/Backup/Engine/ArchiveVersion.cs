using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>One stored version of an archive.</summary>
    public class ArchiveVersion
    {
        public ArchiveVersion(string name, DateTime modificationDate)
        {
            Name = name;
            ModificationDate = modificationDate;
        }

        public string Name { get; private set; }

        public DateTime ModificationDate { get; private set; }

        public DateTime GetModificationDate()
        {
            return ModificationDate;
        }
    }
}
