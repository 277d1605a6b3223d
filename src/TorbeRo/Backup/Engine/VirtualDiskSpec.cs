using System.IO;
using DiscUtils.Streams;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A disk to be exposed as a file by a VirtualDriveSession.
    /// </summary>
    public class VirtualDiskSpec
    {
        public VirtualDiskSpec(Stream content, string name, Ownership ownership, bool writable)
        {
            Content = content;
            Name = name;
            Ownership = ownership;
            Writable = writable;
        }

        public Stream Content { get; private set; }

        public string Name { get; private set; }

        public Ownership Ownership { get; private set; }

        public bool Writable { get; private set; }
    }
}
