// Stand-in for the Azure step that builds the virtual machine from the uploaded disks (OS disk first): writes the machine as an XML file in the Azure folder's vms subfolder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    public class AzureFinalizeTask : BackupItem
    {
        public delegate void AzureFinalizeCallback(string message);

        private readonly List<AzureDiskUpload> disks;
        private readonly AzureRestoreClient client;
        private readonly AzureFinalizeCallback progress;

        public AzureFinalizeTask(List<AzureDiskUpload> disks, AzureRestoreClient client, AzureFinalizeCallback progress)
        {
            this.disks = disks;
            this.client = client;
            this.progress = progress;
        }

        /// <summary>Builds the Azure virtual machine from the uploaded disks (OS disk first) and reports progress.</summary>
        public override void Execute()
        {
            if (!disks.Any(d => d.CreateVm))
            {
                return;
            }
            RestoreToAzureArgs args = client.Args;
            string path = System.IO.Path.Combine(client.Folder("vms"), RestoreDiskImagePlan.FormatVDiskName(args.InstanceNameTag) + ".xml");
            new XElement("VirtualMachine", new XAttribute("name", args.InstanceNameTag ?? string.Empty), new XAttribute("plan", args.InstancePlanTag ?? string.Empty),
                new XAttribute("location", args.Location ?? string.Empty), new XAttribute("size", args.VMSize ?? string.Empty),
                disks.Where(d => d.CreateVm).Select(d => new XElement("Disk", d.Path))).Save(path);
            progress(path);
        }
    }
}
