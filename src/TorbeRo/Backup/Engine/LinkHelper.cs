/*
 * Finds where a symbolic link or junction leads. ResolveLinkTargetSafe uses FinalPathWindows on
 * Windows NT and ReadLinkUnix elsewhere, turns a relative target into a full path beside the link,
 * and falls back to the input path on a null result or any exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TorbeRo.Backup.Engine
{
    public static class LinkHelper
    {
        /// <summary>
        /// The folder a symbolic link or junction points to, as a full path; the path itself when
        /// it is not a link or the target cannot be read.
        /// </summary>
        public static string ResolveLinkTargetSafe(string path)
        {
            try
            {
                // On Windows the final path comes back absolute, so the Combine below returns it
                // unchanged; readlink may give a relative target.
                string target = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? FinalPathWindows(path)
                    : ReadLinkUnix(path);
                if (string.IsNullOrEmpty(target))
                {
                    return path;
                }
                // Trimming a trailing separator makes GetDirectoryName yield the link's parent:
                // /data/link/ with target ../real gives /data, then /data/../real, then /real.
                return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar)) ?? string.Empty, target));
            }
            catch (Exception ex)
            {
                Logger.Debug("Cannot resolve the link " + path, ex);
                return path;
            }
        }

        private static string ReadLinkUnix(string path)
        {
            var buffer = new byte[4096];
            long length = readlink(path.TrimEnd('/'), buffer, (IntPtr)buffer.Length).ToInt64();
            // readlink writes no terminating null and returns -1 when the path is not a link, so
            // only a positive length is decoded.
            return length <= 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        private static string FinalPathWindows(string path)
        {
            const uint FileReadAttributes = 0x80;
            const uint ShareAll = 0x7;
            const uint OpenExisting = 3;
            // Backup semantics lets CreateFile open a directory handle, which a junction or folder
            // link needs.
            const uint BackupSemantics = 0x02000000;
            IntPtr handle = CreateFile(path, FileReadAttributes, ShareAll, IntPtr.Zero, OpenExisting, BackupSemantics, IntPtr.Zero);
            if (handle == new IntPtr(-1))
            {
                return null;
            }
            try
            {
                var text = new StringBuilder(1024);
                uint length = GetFinalPathNameByHandle(handle, text, (uint)text.Capacity, 0);
                // A return at or above the capacity is the buffer size the call would need, so the
                // result is dropped rather than read truncated.
                if (length == 0 || length >= text.Capacity)
                {
                    return null;
                }
                string result = text.ToString();
                // Strips the long-path prefix: \\?\UNC\srv\share becomes \\srv\share, and \\?\C:\x
                // becomes C:\x.
                return result.StartsWith(@"\\?\UNC\") ? @"\\" + result.Substring(8)
                    : result.StartsWith(@"\\?\") ? result.Substring(4) : result;
            }
            finally
            {
                CloseHandle(handle);
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(string name, uint access, uint share, IntPtr security, uint disposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetFinalPathNameByHandle(IntPtr handle, StringBuilder path, uint length, uint flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
