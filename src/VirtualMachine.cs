using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine;

/// <summary>
/// A virtual machine seen on a host. The name is its key: GetKey(), GetName() and Name are one
/// value here (a Hyper-V machine's key is its folder).
/// </summary>
public class VirtualMachine
{
    private readonly List<EsxiVmDiskRef> files = new List<EsxiVmDiskRef>();

    public VirtualMachine()
    {
    }

    public VirtualMachine(string name, string uuid, VMPowerStates powerState)
    {
        Name = name;
        Uuid = uuid;
        PowerState = powerState;
    }

    public string Name { get; set; }

    public string Uuid { get; set; }

    public VMPowerStates PowerState { get; set; }

    public bool CbtSupported { get; set; }

    public bool CbtEnabled { get; set; }

    public List<EsxiVmDiskRef> Files
    {
        get { return files; }
    }

    public virtual string GetKey()
    {
        return GetName();
    }

    public virtual string GetName()
    {
        return Name;
    }

    public virtual VMPowerStates GetPowerState()
    {
        return PowerState;
    }

    public virtual string GetUuid()
    {
        return Uuid;
    }

    public virtual IEnumerable<EsxiVmDiskRef> GetFiles()
    {
        return files;
    }

    public virtual bool IsCbtSupported()
    {
        return CbtSupported;
    }

    public virtual bool IsCbtEnabled()
    {
        return CbtEnabled;
    }

    public virtual void SetCbtEnabled(bool enabled)
    {
        CbtEnabled = enabled;
    }

    /// <summary>
    /// Areas (offset, length) of a disk changed since the given change id; the host answers it.
    /// </summary>
    public virtual Dictionary<long, long> GetChangedAreas(SnapshotHandle snapshot, int deviceKey, long capacity, string changeId)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// The change id a stored configuration recorded for the disk with the given device key, or null.
    /// </summary>
    public static string GetChangeId(VMConfigESXi config, int deviceKey)
    {
        if (config == null || config.Disks == null)
        {
            return null;
        }

        VMConfigESXi.DiskConfig disk = config.Disks.FirstOrDefault(d => d.DeviceKey == deviceKey);
        return disk == null ? null : disk.ChangeId;
    }

    public override string ToString()
    {
        return GetName();
    }
}
