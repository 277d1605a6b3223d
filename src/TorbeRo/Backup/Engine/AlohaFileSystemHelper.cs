namespace TorbeRo.Backup.Engine
{
    public static class AlohaFileSystemHelper
    {
        /// <summary>The separator of storage paths.</summary>
        public const string PathSeparator = "/";
    }
}
