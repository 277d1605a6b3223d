using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One virtual disk of a machine being backed up or restored: its file name, identity,
    /// controller position and capacity. The three constructors are the three ways callers
    /// describe a disk (a snapshot disk, a created machine's disk, a disk by name and path).
    /// </summary>
    public class DiskBackupItem
    {
        /// <summary>A disk of a snapshot being backed up.</summary>
        public DiskBackupItem(string fileName, string sourcePath, string changeId, int deviceKey, long capacity)
        {
            FileName = fileName;
            SourcePath = sourcePath;
            ChangeId = changeId;
            DeviceKey = deviceKey;
            Capacity = capacity;
        }

        /// <summary>A disk of a machine created for a restore.</summary>
        public DiskBackupItem(string fileName, Guid id, int controllerKey, int unitNumber, long capacity)
        {
            FileName = fileName;
            Id = id;
            ControllerKey = controllerKey;
            UnitNumber = unitNumber;
            Capacity = capacity;
        }

        /// <summary>A disk known by name and datastore path.</summary>
        public DiskBackupItem(string name, string sourcePath, long capacity, int controllerKey, int unitNumber)
        {
            FileName = name;
            SourcePath = sourcePath;
            Capacity = capacity;
            ControllerKey = controllerKey;
            UnitNumber = unitNumber;
        }

        public string FileName { get; private set; }

        public Guid Id { get; private set; }

        public string DeviceBackingFileName { get; set; }

        private string SourcePath { get; set; }

        private string ChangeId { get; set; }

        private int DeviceKey { get; set; }

        private int ControllerKey { get; set; }

        private int UnitNumber { get; set; }

        private long Capacity { get; set; }

        private Guid DiskId { get; set; }

        private Dictionary<long, long> ChangedAreas { get; set; }

        public string GetName()
        {
            return FileName;
        }

        public string GetFileName()
        {
            return FileName;
        }

        public string GetSourcePath()
        {
            return SourcePath;
        }

        public long GetCapacity()
        {
            return Capacity;
        }

        public Guid GetDiskId()
        {
            return DiskId;
        }

        public void SetDiskId(Guid diskId)
        {
            DiskId = diskId;
        }

        public void SetChangedAreas(Dictionary<long, long> changedAreas)
        {
            ChangedAreas = changedAreas;
        }
    }
}
