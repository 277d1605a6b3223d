using System.IO;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Attributes of a path without following it when it is a link.
    /// </summary>
    public class LinkInfo
    {
        public LinkInfo(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public FileAttributes Attributes
        {
            get { return File.GetAttributes(Path); }
        }
    }
}
