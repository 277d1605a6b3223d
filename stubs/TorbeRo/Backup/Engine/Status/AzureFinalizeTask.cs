// Stand-in for the Azure step that builds the virtual machine from the uploaded disks (OS disk first): works through the Azure stand-in client.
using System;
using System.Collections.Generic;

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
            throw new NotImplementedException();
        }
    }
}
