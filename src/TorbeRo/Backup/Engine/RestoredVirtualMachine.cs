namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A machine of an ESXi restore plan: the backed-up machine (host and name) and the name it is
    /// restored under.
    /// </summary>
    public class RestoredVirtualMachine
    {
        public string HostName { get; set; }

        public string VMName { get; set; }

        public string NewVMName { get; set; }
    }
}
