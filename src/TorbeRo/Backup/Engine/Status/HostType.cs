namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Kind of virtual machine host. ESXi and Esxi are one value under the callers' two spellings.
    /// </summary>
    public enum HostType
    {
        ESXi = 0,
        Esxi = ESXi,
        HyperV = 1
    }
}
