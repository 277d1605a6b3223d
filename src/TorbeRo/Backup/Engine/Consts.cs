namespace TorbeRo.Backup.Engine
{
    /// <summary>Fixed names of the file index.</summary>
    public static class Consts
    {
        /// <summary>Prefix of checksum entries' paths; empty, so a path is its own checksum key.</summary>
        public const string CheckSumFilePathPrefix = "";

        /// <summary>Suffix that turns a file's path into the path of its timestamp entry.</summary>
        public const string TimestampPath = "\\.timestamp";
    }
}
