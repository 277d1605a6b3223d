namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The format generation of a stored VM index: below 3 every disk group has its own
    /// encryption and compression settings.
    /// </summary>
    public class VimIndexVersion
    {
        public VimIndexVersion(int generation)
        {
            Generation = generation;
        }

        public int Generation { get; private set; }
    }
}
