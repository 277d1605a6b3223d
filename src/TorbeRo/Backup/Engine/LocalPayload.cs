namespace TorbeRo.Backup.Engine
{
    public static class LocalPayload
    {
        /// <summary>
        /// Blocks read ahead while reading a disk for an image backup.
        /// </summary>
        public static int PrefetchBlockCount { get; set; }
    }
}
