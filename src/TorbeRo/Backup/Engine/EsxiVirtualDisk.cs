using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A virtual disk of a machine snapshot, with what block-level and changed-block backup need:
    /// the device key and the change id.
    /// </summary>
    public class EsxiVirtualDisk : EsxiVmDiskRef
    {
        public int DeviceKey { get; set; }

        public string ChangeId { get; set; }

        public string GetFileName()
        {
            return FileName;
        }

        public string GetChangeId()
        {
            return ChangeId;
        }

        public int GetDeviceKey()
        {
            return DeviceKey;
        }

        public Guid GetDiskId()
        {
            return Id;
        }
    }
}
