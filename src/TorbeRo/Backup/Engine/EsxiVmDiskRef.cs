using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A disk attached to a virtual machine: its file, identity, controller position and size.
    /// Readable properties and Get methods are the same values under the callers' spellings.
    /// </summary>
    public class EsxiVmDiskRef
    {
        public string Name { get; set; }

        public string FileName { get; set; }

        public string Path { get; set; }

        public string BackingFileName { get; set; }

        public Guid Id { get; set; }

        public int ControllerKey { get; set; }

        public int UnitNumber { get; set; }

        public long CapacityInBytes { get; set; }

        public string GetName()
        {
            return Name;
        }

        public string GetPath()
        {
            return Path;
        }

        public long GetCapacity()
        {
            return CapacityInBytes;
        }

        public int GetControllerKey()
        {
            return ControllerKey;
        }

        public int GetUnitNumber()
        {
            return UnitNumber;
        }
    }
}
