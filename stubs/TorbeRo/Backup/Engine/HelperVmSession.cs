// Stand-in for the remote-restore helper VM: a helper VM is a folder under the RemoteRestoreFolder setting's folder; its restore runs on a thread of this process, writing each restored disk (of the plan's disk image backup, or the VHD disks of its VM backup) there as a raw image (disk0.img, ...) and its status as status.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DiscUtils.Streams;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    internal class HelperVmSession : IRemoteRestoreSession
    {
        private readonly RestoreDiskImagePlanBase plan;
        private readonly RemoteRestoreContext context;
        private volatile bool stopped;

        public HelperVmSession(RestoreDiskImagePlanBase plan, RemoteRestoreContext context)
        {
            this.plan = plan;
            this.context = context;
        }

        private static string Folder(RemoteExecParams execParams)
        {
            return Path.Combine(EngineSettings.Instance.RemoteRestoreFolder, execParams.InstanceId);
        }

        public RemoteExecParams StartRemoteRestore()
        {
            var execParams = new RemoteExecParams { InstanceId = plan.RemoteRestorePrefix + Guid.NewGuid().ToString("N") };
            Directory.CreateDirectory(Folder(execParams));
            var status = new PlanStatus { Mode = ExecutionStatus.Running };
            Save(execParams, status);
            new Thread(() => Restore(execParams, status)) { IsBackground = true }.Start();
            return execParams;
        }

        private static void Save(RemoteExecParams execParams, PlanStatus status)
        {
            string path = Path.Combine(Folder(execParams), "status.xml");
            SerializeHelper<PlanStatus>.ToXml(path + ".tmp", status);
            File.Delete(path);
            File.Move(path + ".tmp", path);
        }

        /// <summary>Restores the disks of the plan's VM version, or every disk of its disk configuration from the disk image backup at its point in time.</summary>
        private void Restore(RemoteExecParams execParams, PlanStatus status)
        {
            try
            {
                int index = 0;
                foreach (SparseStream disk in Disks(plan.GetActualConnection()))
                {
                    if (stopped)
                    {
                        break;
                    }
                    using (var file = File.Create(Path.Combine(Folder(execParams), "disk" + index++ + ".img")))
                    {
                        disk.CopyTo(file);
                        status.BytesSent = status.UploadedFileSize += file.Length;
                        status.UploadedFileCount++;
                    }
                    Save(execParams, status);
                }
                status.Mode = stopped ? ExecutionStatus.Canceled : ExecutionStatus.Completed;
            }
            catch (Exception ex)
            {
                status.Error = new BaseError(ex.Message);
                status.Mode = ExecutionStatus.Error;
            }
            Save(execParams, status);
        }

        private IEnumerable<SparseStream> Disks(BaseConnection connection)
        {
            AdvancedOptions.Instance.DecryptionPassword = plan.EncryptionPassword;
            var vmPlan = plan as RestoreVirtualMachinesToCloudPlan;
            if (vmPlan != null)
            {
                BrowserItem version = HostConnection.Create(connection, true).GetHost(vmPlan.HostName).GetVMData(vmPlan.VmName).GetVersion(vmPlan.PointInTime);
                var locator = new DiskFileLocator(connection, new EncryptionKeyProvider(plan.EncryptionPassword), version.GetFiles().ToList(), null, plan.SkipLostRevisions);
                foreach (VMFile file in version.GetFiles().Where(VirtualMachineRestoreBase.IsDiskImgExt))
                {
                    yield return BlockUploadStreamFactory.OpenDisk(BackupPathHelper.Unslash(file.HistoryPath), locator).Content;
                }
                yield break;
            }
            var transfer = new HistoryComparer(connection, true, false);
            var data = SerializeHelper<DiskImageBackupData>.FromStream(connection.OpenStoredVersion(transfer.C(DiskImageBackupData.GetDiskImageMetadataPath()).a(plan.PointInTimeUTC).CloudPath));
            var restorer = new BlockLevelRestoreOperation(transfer, data, null, connection, new EncryptionKeyProvider(plan.EncryptionPassword), plan.SkipLostRevisions, null, false);
            foreach (RestoreDisk disk in ((RestoreDiskImagePlan)plan).RestoreDiskConfiguration)
            {
                disk.BootsectorStream = restorer.gb(disk.SourceDisk);
                foreach (RestoreDisk.RestoreVolume volume in disk.RestoreVolumes)
                {
                    volume.Stream = restorer.gB(volume.SourceDisk.GetVolumeFileName(volume.SourceVolume, HistoryPathHelper.DiskImageFolderName), volume.SourceVolume, AccessMode.Read, null);
                }
                yield return new DiskRestoreAdapter(disk).Content;
            }
        }

        public bool IsInstanceAlive(RemoteExecParams execParams)
        {
            return Directory.Exists(Folder(execParams));
        }

        public PlanStatus GetPreciseRestoreStatus(RemoteExecParams execParams)
        {
            string path = Path.Combine(Folder(execParams), "status.xml");
            return File.Exists(path) ? SerializeHelper<PlanStatus>.FromStream(new MemoryStream(File.ReadAllBytes(path))) : null;
        }

        public int GetDelay()
        {
            return 1;
        }

        public void StopRestore(RemoteExecParams execParams)
        {
            stopped = true;
        }

        /// <summary>Removes the disks the cancelled restore wrote.</summary>
        public void RevertInstance(RemoteExecParams execParams)
        {
            foreach (string disk in Directory.GetFiles(Folder(execParams), "disk*.img"))
            {
                File.Delete(disk);
            }
        }

        /// <summary>The helper's work is done: its status file goes, the restored disks stay.</summary>
        public void CompleteRestore(RemoteExecParams execParams)
        {
            File.Delete(Path.Combine(Folder(execParams), "status.xml"));
        }

        public RemoteExecParams CreateRemoteExecVm()
        {
            throw new NotImplementedException();
        }

        public bool IsVmAvailable(RemoteExecParams execParams)
        {
            throw new NotImplementedException();
        }

        public PlanStatus GetStatus(RemoteExecParams execParams)
        {
            throw new NotImplementedException();
        }

        public int StatusCheckInterval()
        {
            throw new NotImplementedException();
        }

        public void StopBackup(RemoteExecParams execParams)
        {
            throw new NotImplementedException();
        }

        public void DeleteRemoteExecVm(RemoteExecParams execParams)
        {
            throw new NotImplementedException();
        }

        public void KillRemoteRestoreVm(RemoteExecParams execParams)
        {
            throw new NotImplementedException();
        }
    }
}
