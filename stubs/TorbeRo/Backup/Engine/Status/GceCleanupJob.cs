// Stand-in for the Google Compute Engine step that builds the instance from the uploaded disks and removes what an earlier run left: an instance is an XML file in the GCE folder's instances subfolder naming its disk files; a snapshot restore moves the disks to snapshots.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine.Status
{
    public class GceCleanupJob : BackupItem
    {
        public delegate void GceCleanupCallback(string message);

        private readonly List<GceDiskUpload> disks;
        private readonly GceRestoreClient client;
        private readonly GceCleanupCallback progress;

        public GceCleanupJob(List<GceDiskUpload> disks, GceRestoreClient client, GceCleanupCallback progress)
        {
            this.disks = disks;
            this.client = client;
            this.progress = progress;
        }

        private static string InstancePath(GceRestoreClient client)
        {
            return System.IO.Path.Combine(client.Folder("instances"), RestoreDiskImagePlan.FormatVDiskName(client.Config.InstanceNameTag) + ".xml");
        }

        /// <summary>Removes the instance and disks an earlier run of the same restore left behind.</summary>
        public static void ClearInstance(GceRestoreClient client)
        {
            string path = InstancePath(client);
            if (client.Config.InstanceNameTag != null && File.Exists(path))
            {
                foreach (XElement disk in XElement.Load(path).Elements("Disk"))
                {
                    File.Delete(disk.Value);
                }
                File.Delete(path);
            }
        }

        /// <summary>Builds the GCE instance from the uploaded disks (system disk first) and reports progress.</summary>
        public override void Execute()
        {
            RestoreToGCEArgs args = client.Config;
            if (args.GCERestoreType == RestoreToGCEArgs.GCERestoreTypeEnum.Snapshot)
            {
                foreach (GceDiskUpload disk in disks)
                {
                    File.Move(disk.Path, System.IO.Path.Combine(client.Folder("snapshots"), System.IO.Path.GetFileName(disk.Path)));
                    progress(disk.Path);
                }
                return;
            }
            new XElement("Instance", new XAttribute("name", args.InstanceNameTag ?? string.Empty), new XAttribute("plan", args.InstancePlanTag ?? string.Empty),
                new XAttribute("zone", args.Zone ?? string.Empty), new XAttribute("machineType", args.MachineType ?? string.Empty),
                disks.Select(d => new XElement("Disk", d.Path))).Save(InstancePath(client));
            progress(InstancePath(client));
        }
    }
}
