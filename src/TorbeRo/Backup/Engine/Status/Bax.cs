namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A Hyper-V virtual machine: its name and its folder (id).
    /// </summary>
    public class Bax : VirtualMachine
    {
        public string Name { get; set; }

        public string Folder { get; set; }

        public string B()
        {
            return Name;
        }

        public string SM()
        {
            return Folder;
        }
    }
}
