// Stand-in for the Azure compute API data: one virtual machine size.
namespace TorbeRo.Backup.Engine.Status
{
    public class AzureVMSize
    {
        public string Name { get; set; }

        public string MaxDataDiskCount { get; set; }
    }
}
