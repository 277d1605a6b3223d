/*
 * Turns on the backup or restore privilege in the current process's access token through advapi32.
 * It opens the token, looks up the privilege's LUID by name, then adjusts the token. Any failing
 * step throws a Win32Exception built from the last Windows error. Once the token is opened, its
 * handle is closed on every path, including when an exception is thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Enables a Windows privilege on the process token. Elsewhere there are no such privileges
    /// and Enable throws PlatformNotSupportedException.
    /// </summary>
    public static class PrivilegeHelper
    {
        private const uint TokenAdjustPrivileges = 0x20;
        private const uint TokenQuery = 0x8;
        private const uint SePrivilegeEnabled = 0x2;
        private const int ErrorNotAllAssigned = 1300;

        public static void Enable(Privilege privilege)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException("Privileges exist only on Windows.");
            }
            // Every value other than Backup maps to the restore privilege.
            string name = privilege == Privilege.Backup ? "SeBackupPrivilege" : "SeRestorePrivilege";
            IntPtr token;
            if (!OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out token))
            {
                throw new Win32Exception();
            }
            try
            {
                // One entry, marked enabled. Luid is filled in by the lookup below before the
                // struct is passed to AdjustTokenPrivileges.
                var state = new TokenPrivileges { PrivilegeCount = 1, Attributes = SePrivilegeEnabled };
                if (!LookupPrivilegeValue(null, name, out state.Luid))
                {
                    throw new Win32Exception();
                }
                // AdjustTokenPrivileges returns true even when the token does not hold the
                // privilege. It reports that only as last error 1300 (not all assigned), so both
                // are checked. The parameterless Win32Exception then picks up that same error
                // code.
                if (!AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero)
                    || Marshal.GetLastWin32Error() == ErrorNotAllAssigned)
                {
                    throw new Win32Exception();
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES with a single LUID and attributes entry. Pack = 4 puts the
        /// 64-bit Luid at offset 4, right after the count, as in the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        /// <summary>
        /// Returns a pseudo-handle for the current process that needs no closing.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges state,
            uint bufferLength, IntPtr previous, IntPtr returnLength);
    }
}
