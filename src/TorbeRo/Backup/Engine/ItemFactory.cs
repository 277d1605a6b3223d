using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// History paths of a system image backup: the image's files and folders under RootFolderName,
    /// and the image description file. GetSystemImageHistoryType reads a stored path back.
    /// </summary>
    public static class ItemFactory
    {
        public const string RootFolderName = "SystemImage";
        public const string ImageFolderName = "image";
        public const string UnknownFolderName = "unknown";
        public const string ImageInfoFileName = "systemimage.xml";

        private const char Separator = '\\';

        public static string SystemImageInfoName()
        {
            return ImageInfoFileName;
        }

        /// <summary>Joins the parts with backslashes, under RootFolderName when withRootFolder.</summary>
        public static string Create(bool withRootFolder, params string[] parts)
        {
            IEnumerable<string> all = parts.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.Trim(Separator, '/'));
            if (withRootFolder)
            {
                all = new[] { RootFolderName }.Concat(all);
            }
            return string.Join(Separator.ToString(), all.Where(p => p.Length > 0));
        }

        /// <summary>
        /// ImageFolderName for a stored image file, with dirSubPath its folder under the image root;
        /// UnknownFolderName for anything else (the description file, foreign paths).
        /// </summary>
        public static string GetSystemImageHistoryType(string historyPath, string imageFilePath, out string dirSubPath)
        {
            dirSubPath = string.Empty;
            if (string.IsNullOrEmpty(historyPath))
            {
                return UnknownFolderName;
            }

            string path = historyPath.Replace('/', Separator).TrimStart(Separator);
            string prefix = RootFolderName + Separator;
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return UnknownFolderName;
            }

            string relative = path.Substring(prefix.Length);
            if (string.Equals(relative, ImageInfoFileName, StringComparison.OrdinalIgnoreCase))
            {
                return UnknownFolderName;
            }

            int last = relative.LastIndexOf(Separator);
            dirSubPath = last < 0 ? string.Empty : relative.Substring(0, last).Replace(Separator, System.IO.Path.DirectorySeparatorChar);
            return ImageFolderName;
        }
    }
}
