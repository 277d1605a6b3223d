namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Where a stored item lives: its folder and full path in storage.
    /// </summary>
    public class CloudPath
    {
        public CloudPath(string cloudFolder, string fileName)
        {
            CloudFolder = cloudFolder;
            FileName = fileName;
        }

        public string CloudFolder { get; private set; }

        public string FileName { get; private set; }

        public string Path
        {
            get { return GetFullPath(); }
        }

        public string GetFullPath()
        {
            if (string.IsNullOrEmpty(CloudFolder))
            {
                return FileName;
            }
            return CloudFolder.TrimEnd('\\', '/') + "\\" + FileName;
        }

        /// <summary>
        /// The path as the web access page takes it (forward slashes).
        /// </summary>
        public string GetWebAccessPath()
        {
            return GetFullPath().Replace('\\', '/');
        }
    }
}
