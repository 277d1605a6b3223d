// Stand-in for the Google Compute Engine step that builds the instance from the uploaded disks and removes what an earlier run left: works through the GCE stand-in client.
using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Status
{
    public class GceCleanupJob : BackupItem
    {
        public delegate void GceCleanupCallback(string message);

        private readonly List<DiskUploadTask2> disks;
        private readonly GceRestoreClient client;
        private readonly GceCleanupCallback progress;

        public GceCleanupJob(List<DiskUploadTask2> disks, GceRestoreClient client, GceCleanupCallback progress)
        {
            this.disks = disks;
            this.client = client;
            this.progress = progress;
        }

        /// <summary>Removes the instance and disks an earlier run of the same restore left behind.</summary>
        public static void ClearInstance(GceRestoreClient client)
        {
            throw new NotImplementedException();
        }

        public static void A(GceRestoreClient client)
        {
            ClearInstance(client);
        }

        /// <summary>Builds the GCE instance from the uploaded disks (system disk first) and reports progress.</summary>
        public override void Execute()
        {
            throw new NotImplementedException();
        }
    }
}
