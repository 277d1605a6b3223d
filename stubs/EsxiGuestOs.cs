// Stand-in for an ESXi guest OS descriptor: a guest id known to the host folder, its OS family and network adapter type.
/// <summary>
/// A guest operating system type the host offers. GetId() is the guest id; GetFamily() the OS family.
/// </summary>
public class EsxiGuestOs
{
    public EsxiGuestOs(string id, string family, string networkAdapterType)
    {
        Id = id;
        Family = family;
        NetworkAdapterType = networkAdapterType;
    }

    public string Id { get; private set; }

    public string Family { get; private set; }

    public string NetworkAdapterType { get; private set; }

    public string GetId()
    {
        return Id;
    }

    public string GetFamily()
    {
        return Family;
    }

    public string GetNetworkAdapterType()
    {
        return NetworkAdapterType;
    }
}
