namespace TorbeRo.Backup.Engine
{
    public static class PathNormalizer
    {
        /// <summary>
        /// Gives a history path one separator style (backslash, as history paths use) and no
        /// trailing separator.
        /// </summary>
        public static string Unify(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            return path.Replace('/', '\\').TrimEnd('\\');
        }
    }
}
