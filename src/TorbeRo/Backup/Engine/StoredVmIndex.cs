namespace TorbeRo.Backup.Engine
{
    /// <summary>The index file of a stored virtual machine and the format generation it was written in.</summary>
    public class StoredVmIndex
    {
        private readonly VimIndexVersion version;

        public StoredVmIndex(int generation)
        {
            version = new VimIndexVersion(generation);
        }

        public VimIndexVersion GetVimVersion()
        {
            return version;
        }
    }
}
