// Stand-in for an ESXi host / vCenter datacenter: the machines, datastores and guest OS types of the host folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;

/// <summary>
/// A datacenter (or a single host) of the ESXi stand-in.
/// </summary>
public class EsxiDatacenter
{
    public string Name { get; set; }

    /// <summary>The host folder: one subfolder per datastore.</summary>
    public string Folder { get; set; }

    /// <summary>The machines registered on the host: the folders of the datastores holding a .vmx file.</summary>
    public IEnumerable<VirtualMachine> GetVirtualMachines(RunCancelToken cancel)
    {
        return GetDatastores().SelectMany(d => Directory.GetDirectories(d.Path)).SelectMany(f => Directory.GetFiles(f, "*.vmx"))
            .OrderBy(p => p, StringComparer.Ordinal).Select(EsxiVirtualMachine.Load).ToList();
    }

    public List<EsxiDatastore> GetDatastores()
    {
        return Directory.GetDirectories(Folder).OrderBy(p => p, StringComparer.Ordinal).Select(p => new EsxiDatastore(Path.GetFileName(p), p)).ToList();
    }

    /// <summary>The guest types the host offers: the guestOS = "id family adapter" lines of host.cfg.</summary>
    public IEnumerable<EsxiGuestOs> GetGuestOsList()
    {
        return EsxiVmEnumerator.HostSettings("guestOS").Select(v => v.Split(' ')).Select(v => new EsxiGuestOs(v[0], v[1], v[2])).ToList();
    }
}
