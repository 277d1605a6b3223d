using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// History paths of virtual machine backups: &lt;host type folder&gt;\&lt;host&gt;\&lt;machine&gt;\&lt;file&gt;.
    /// A machine's configuration and its backup description (metadata database) are fixed file
    /// names in its folder.
    /// </summary>
    public static class LocalPathResolver
    {
        public const string EsxiFolderName = "VMware";
        public const string HyperVFolderName = "HyperV";
        public const string UnknownFolderName = "unknown";
        public const string ConfigFileName = "vm.config";
        public const string BackupDescriptionFileName = "vm.backup.db";

        private const char Separator = '\\';

        /// <summary>Path of a machine's stored configuration; rooted with a leading backslash when asked.</summary>
        public static string GetPath(bool rooted, string host, HostType hostType, string vmName)
        {
            return Build(rooted, GetFolderName(hostType), host, vmName, ConfigFileName);
        }

        /// <summary>Path of one stored file of a machine.</summary>
        public static string GetPath(bool rooted, string host, HostType hostType, string vmName, string fileName)
        {
            return Build(rooted, GetFolderName(hostType), host, vmName, fileName);
        }

        /// <summary>Path of a machine's backup description.</summary>
        public static string GetPlanPath(bool rooted, string host, HostType hostType, string vmName)
        {
            return Build(rooted, GetFolderName(hostType), host, vmName, BackupDescriptionFileName);
        }

        /// <summary>
        /// Splits a disk item path (&lt;type&gt;\&lt;host&gt;\&lt;machine&gt;\&lt;disk file&gt;[\...]) into the
        /// path of the disk file (returned), its name and the host type. Null when the path is not
        /// a VM path.
        /// </summary>
        public static string Parse(string historyPath, out string diskName, out HostType hostType)
        {
            diskName = null;
            hostType = HostType.Esxi;
            string[] parts = Split(historyPath);
            if (parts.Length < 4 || !TryGetHostType(parts[0], out hostType))
            {
                return null;
            }

            diskName = parts[3];
            return Build(true, parts.Take(4).ToArray());
        }

        /// <summary>
        /// The host type folder of a VM history path, with dirSubPath the folder of the file below
        /// the machine folder; UnknownFolderName for other paths.
        /// </summary>
        public static string GetHistoryType(string historyPath, out string dirSubPath)
        {
            dirSubPath = string.Empty;
            string[] parts = Split(historyPath);
            HostType hostType;
            if (parts.Length < 4 || !TryGetHostType(parts[0], out hostType))
            {
                return UnknownFolderName;
            }

            dirSubPath = string.Join(Separator.ToString(), parts.Skip(3).Take(parts.Length - 4));
            return parts[0];
        }

        private static string GetFolderName(HostType hostType)
        {
            return hostType == HostType.HyperV ? HyperVFolderName : EsxiFolderName;
        }

        private static bool TryGetHostType(string folderName, out HostType hostType)
        {
            hostType = HostType.Esxi;
            if (string.Equals(folderName, HyperVFolderName, StringComparison.OrdinalIgnoreCase))
            {
                hostType = HostType.HyperV;
                return true;
            }

            return string.Equals(folderName, EsxiFolderName, StringComparison.OrdinalIgnoreCase);
        }

        private static string[] Split(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new string[0];
            }

            return path.Replace('/', Separator).Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Build(bool rooted, params string[] parts)
        {
            IEnumerable<string> all = parts.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.Trim(Separator, '/'));
            string path = string.Join(Separator.ToString(), all.Where(p => p.Length > 0));
            return rooted ? Separator + path : path;
        }
    }
}
