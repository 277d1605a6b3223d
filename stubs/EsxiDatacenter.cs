// Stand-in for an ESXi host / vCenter datacenter: the machines, datastores and guest OS types of the host folder.
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine;

/// <summary>
/// A datacenter (or a single host) of the ESXi stand-in. D() and GetGuestOsList() are one list.
/// </summary>
public class EsxiDatacenter
{
    public string Name { get; set; }

    public IEnumerable<VirtualMachine> GetVirtualMachines(abh cancel)
    {
        throw new NotImplementedException();
    }

    public List<EsxiDatastore> GetDatastores()
    {
        throw new NotImplementedException();
    }

    public IEnumerable<EsxiGuestOs> GetGuestOsList()
    {
        throw new NotImplementedException();
    }

    public IEnumerable<EsxiGuestOs> D()
    {
        return GetGuestOsList();
    }
}
