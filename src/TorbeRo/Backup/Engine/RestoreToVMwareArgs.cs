namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Target of a disk image restore to a new VMware machine: the host to connect to, where the
    /// machine is created and how it is configured.
    /// </summary>
    public class RestoreToVMwareArgs
    {
        public string Host { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public string RestoreToHost { get; set; }

        public string Datastore { get; set; }

        public string VmName { get; set; }

        public string GuestId { get; set; }

        public long MemoryMB { get; set; }

        public int NumCPUs { get; set; }

        public bool ThinProvisioned { get; set; }

        public bool EagerlyScrub { get; set; }

        public string Network { get; set; }

        public bool PowerOnAfterRestore { get; set; }
    }
}
