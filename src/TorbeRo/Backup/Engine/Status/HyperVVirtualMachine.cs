namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A Hyper-V virtual machine: its name and its folder (id).
    /// </summary>
    public class HyperVVirtualMachine : VirtualMachine
    {
        public string Folder { get; set; }

        public override string GetKey()
        {
            return Folder;
        }
    }
}
