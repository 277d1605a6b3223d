using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// The stored configuration of an ESXi virtual machine (saved with each backup as XML and used to
/// create the machine again on restore): hardware, location, disks and networks.
/// </summary>
public class VMConfigESXi
{
    public VMConfigESXi()
    {
        Disks = new List<DiskConfig>();
        Networks = new List<NetworkConfig>();
    }

    public string Name { get; set; }

    public string GuestId { get; set; }

    public long MemoryMB { get; set; }

    public int NumCPUs { get; set; }

    public string DatastoreName { get; set; }

    public List<DiskConfig> Disks { get; set; }

    public List<NetworkConfig> Networks { get; set; }

    public static VMConfigESXi FromXmlStream(Stream stream)
    {
        return (VMConfigESXi)new XmlSerializer(typeof(VMConfigESXi)).Deserialize(stream);
    }

    public void SetVmLocation(string datastoreName, string vmName)
    {
        DatastoreName = datastoreName;
        Name = vmName;
    }

    public void AddVirtualDisks(DiskConfig[] disks)
    {
        Disks.AddRange(disks);
    }

    public void AddNetwork(string adapterType, string networkName)
    {
        Networks.Add(new NetworkConfig { AdapterType = adapterType, NetworkName = networkName });
    }

    /// <summary>
    /// The name (label) of the disk whose UUID matches, compared without regard to case; null when
    /// no disk matches.
    /// </summary>
    public string GetVirtualDeviceLabelByUuid(string uuid)
    {
        DiskConfig disk = Disks.FirstOrDefault(d => string.Equals(d.Uuid, uuid, StringComparison.OrdinalIgnoreCase));
        return disk == null ? null : disk.Name;
    }

    public class DiskConfig
    {
        public string Name { get; set; }

        public string Uuid { get; set; }

        public int DeviceKey { get; set; }

        public string ChangeId { get; set; }

        public long Capacity { get; set; }

        public bool ThinProvisioned { get; set; }

        public bool EagerlyScrub { get; set; }
    }

    public class NetworkConfig
    {
        public string AdapterType { get; set; }

        public string NetworkName { get; set; }
    }
}
