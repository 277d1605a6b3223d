namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Top folders of the history tree and conversion of local paths to history paths.
    /// </summary>
    public static class HistoryPathHelper
    {
        public const string ConfigurationFolderName = "Configuration";

        public const string ReportFolderName = "Reports";

        public const string CustomPathFolderName = "CustomPath";

        public const string DiskImageFolderName = "DiskImage";

        public const string SystemImageFolderName = "SystemImage";

        public const string CloudVMBackupEC2FolderName = "CloudVMBackupEC2";

        /// <summary>
        /// History path of a local path: backslash separators, no drive colon, no leading
        /// separator, under the custom folder when one is given, after an optional prefix.
        /// </summary>
        public static string GetHistoryPathFromLocal(string localPath, string prefix, string customFolder)
        {
            if (localPath == null)
            {
                return null;
            }
            string path = localPath.Replace('/', '\\');
            if (path.Length >= 2 && path[1] == ':')
            {
                path = path.Substring(0, 1) + path.Substring(2);
            }
            path = path.TrimStart('\\');
            if (!string.IsNullOrEmpty(customFolder))
            {
                path = CustomPathFolderName + "\\" + customFolder.Trim('\\', '/') + "\\" + path;
            }
            if (!string.IsNullOrEmpty(prefix))
            {
                path = prefix.TrimEnd('\\', '/') + "\\" + path;
            }
            return path;
        }

        public static bool IsCustomPath(string historyPath)
        {
            return historyPath != null
                && historyPath.StartsWith(CustomPathFolderName + "\\", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
