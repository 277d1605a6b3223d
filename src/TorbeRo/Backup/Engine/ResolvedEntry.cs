namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A virtual machine found on a host.
    /// </summary>
    public class ResolvedEntry
    {
        public ResolvedEntry(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string GetName()
        {
            return Name;
        }
    }
}
