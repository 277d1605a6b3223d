/*
 * Gives the UTC last write time of a path, taking the folder's timestamp when a directory exists
 * there and the file's otherwise.
 */
using System;
using System.IO;

namespace TorbeRo.Backup.Engine
{
    public static class PathHelper
    {
        public static DateTime GetLastWriteTimeUTC(string path)
        {
            return Directory.Exists(path) ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
        }
    }
}
