namespace TorbeRo.Backup.Engine.Status
{
    public enum HostType
    {
        ESXi,
        Esxi,
        HyperV
    }
}
