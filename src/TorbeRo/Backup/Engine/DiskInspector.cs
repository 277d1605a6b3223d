using System;
using DiscUtils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Looks into the disk of a booted test machine for signs that its OS has started.
    /// </summary>
    public class DiskInspector
    {
        public DiskInspectionResult Inspect(VirtualDisk disk)
        {
            throw new NotImplementedException();
        }

        public class DiskInspectionResult
        {
            private bool win8Detected;
            private bool win10Detected;
            private bool sshAlive;

            public string BackupKey { get; set; }

            public void SetWin8Detected(bool value)
            {
                win8Detected = value;
            }

            public void SetWin10Detected(bool value)
            {
                win10Detected = value;
            }

            public bool IsOsLoaded()
            {
                return win8Detected || win10Detected;
            }

            public bool IsSshAlive()
            {
                return sshAlive;
            }
        }
    }
}
