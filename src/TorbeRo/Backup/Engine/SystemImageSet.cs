using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The stored files of one system image: its image file and the parts to restore.
    /// </summary>
    public class SystemImageSet
    {
        public SystemImageSet()
        {
            PartFiles = new List<SystemImageFile>();
        }

        public string ImageFilePath { get; set; }

        public List<SystemImageFile> PartFiles { get; set; }
    }
}
