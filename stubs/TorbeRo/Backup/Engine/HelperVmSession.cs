// Stand-in for the remote-restore helper VM: a helper VM is a folder under the RemoteRestoreFolder setting's folder; its restore runs on a thread of this process, writing each restored disk (of the plan's disk image backup, or the VHD disks of its VM backup) there as a raw image (disk0.img, ...), or, for an EC2 instance backup, copying the copy plan's items from the file systems of the snapshots (the EC2 stand-in's snapshots/<id>.img) to the plan's CustomPath (under the helper's folder when relative) in a folder per source volume; its status is status.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DiscUtils;
using DiscUtils.Streams;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    internal class HelperVmSession : IRemoteRestoreSession, IRemoteRestoreExecutor
    {
        private readonly RestoreDiskImagePlanBase plan;
        private readonly RemoteRestoreContext context;
        private volatile bool stopped;
        private List<CloudVMBackupEC2SnapshotData> snapshots;
        private TorbeRo.Backup.Engine.Plan.Plan copyPlan;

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
            return Start(plan.RemoteRestorePrefix, WriteDisks);
        }

        private RemoteExecParams Start(string prefix, Action<RemoteExecParams, PlanStatus> work)
        {
            var execParams = new RemoteExecParams { InstanceId = prefix + Guid.NewGuid().ToString("N") };
            Directory.CreateDirectory(Folder(execParams));
            var status = new PlanStatus { Mode = ExecutionStatus.Running };
            Save(execParams, status);
            new Thread(() => Restore(execParams, status, work)) { IsBackground = true }.Start();
            return execParams;
        }

        private static void Save(RemoteExecParams execParams, PlanStatus status)
        {
            string path = Path.Combine(Folder(execParams), "status.xml");
            SerializeHelper<PlanStatus>.ToXml(path + ".tmp", status);
            File.Delete(path);
            File.Move(path + ".tmp", path);
        }

        private void Restore(RemoteExecParams execParams, PlanStatus status, Action<RemoteExecParams, PlanStatus> work)
        {
            try
            {
                work(execParams, status);
                status.Mode = stopped ? ExecutionStatus.Canceled : ExecutionStatus.Completed;
            }
            catch (Exception ex)
            {
                status.Error = new BaseError(ex.Message);
                status.Mode = ExecutionStatus.Error;
            }
            Save(execParams, status);
        }

        /// <summary>Restores the disks of the plan's VM version, or every disk of its disk configuration from the disk image backup at its point in time.</summary>
        private void WriteDisks(RemoteExecParams execParams, PlanStatus status)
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
                    Count(status, file.Length);
                }
                Save(execParams, status);
            }
        }

        private static void Count(PlanStatus status, long length)
        {
            status.BytesSent = status.UploadedFileSize += length;
            status.UploadedFileCount++;
        }

        /// <summary>Copies the items of the copy plan, but its excluded items, from the first file system of each snapshot that holds any.</summary>
        private void CopyItems(RemoteExecParams execParams, PlanStatus status)
        {
            foreach (CloudVMBackupEC2SnapshotData snapshot in snapshots)
            {
                if (stopped)
                {
                    break;
                }
                string target = Path.Combine(Folder(execParams), copyPlan.CustomPath ?? string.Empty, snapshot.VolumeId);
                using (var disk = new DiscUtils.Raw.Disk(Path.Combine(EngineSettings.Instance.Ec2Folder, "snapshots", snapshot.SnapshotId + ".img"), FileAccess.Read))
                {
                    ResultHelper.FindInFileSystems(disk, fileSystem => CopyItems(fileSystem, target, status), false);
                }
                Save(execParams, status);
            }
        }

        private ResultHelper.ExistsResult<bool> CopyItems(DiscFileSystem fileSystem, string target, PlanStatus status)
        {
            bool found = false;
            foreach (string path in copyPlan.Items.Select(i => VolumePath(i.Path)))
            {
                IEnumerable<string> files = fileSystem.FileExists(path) ? new[] { path } : fileSystem.DirectoryExists(path) ? fileSystem.GetFiles(path, "*", SearchOption.AllDirectories) : new string[0];
                foreach (string file in files.Where(f => !copyPlan.ExcludedItems.Any(e => (f.Replace('\\', '/') + "/").StartsWith(VolumePath(e.Path).Replace('\\', '/') + "/", StringComparison.OrdinalIgnoreCase))))
                {
                    string copy = Path.Combine(target, file.Replace('\\', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    using (Stream source = fileSystem.OpenFile(file, FileMode.Open, FileAccess.Read))
                    using (var destination = File.Create(copy))
                    {
                        source.CopyTo(destination);
                        Count(status, destination.Length);
                    }
                    found = true;
                }
            }
            return new ResultHelper.ExistsResult<bool>(found, found);
        }

        /// <summary>A path of the instance (C:\dir\file) as a path on its volume (dir\file).</summary>
        private static string VolumePath(string path)
        {
            return path.Substring(path.IndexOf(':') + 1).Trim('\\', '/');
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
            var data = SerializeHelper<DiskImageBackupData>.FromStream(connection.OpenStoredVersion(transfer.GetFileEntry(DiskImageBackupData.GetDiskImageMetadataPath()).FindVersion(plan.PointInTimeUTC).CloudPath));
            var restorer = new BlockLevelRestoreOperation(transfer, data, null, connection, new EncryptionKeyProvider(plan.EncryptionPassword), plan.SkipLostRevisions, null, false);
            foreach (RestoreDisk disk in ((RestoreDiskImagePlan)plan).RestoreDiskConfiguration)
            {
                disk.BootsectorStream = restorer.OpenBootRecord(disk.SourceDisk);
                foreach (RestoreDisk.RestoreVolume volume in disk.RestoreVolumes)
                {
                    volume.Stream = restorer.OpenVolume(volume.SourceDisk.GetVolumeFileName(volume.SourceVolume, HistoryPathHelper.DiskImageFolderName), volume.SourceVolume, AccessMode.Read, null);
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

        public void SetSnapshots(List<CloudVMBackupEC2SnapshotData> snapshots)
        {
            this.snapshots = snapshots;
        }

        public void SetPlan(TorbeRo.Backup.Engine.Plan.Plan plan)
        {
            copyPlan = plan;
        }

        public RemoteExecParams CreateRemoteExecVm()
        {
            // The id is "i-" followed by the 32 hex digits of a new GUID, while a real EC2
            // instance id has 8 or 17 hexadecimal characters after "i-".
            return Start("i-", CopyItems);
        }

        public bool IsVmAvailable(RemoteExecParams execParams)
        {
            return IsInstanceAlive(execParams);
        }

        public PlanStatus GetStatus(RemoteExecParams execParams)
        {
            return GetPreciseRestoreStatus(execParams);
        }

        public int StatusCheckInterval()
        {
            return GetDelay();
        }

        public void StopBackup(RemoteExecParams execParams)
        {
            StopRestore(execParams);
        }

        /// <summary>Removes the helper VM of a cancelled copy with what it copied.</summary>
        public void DeleteRemoteExecVm(RemoteExecParams execParams)
        {
            Directory.Delete(Folder(execParams), true);
        }

        public void KillRemoteRestoreVm(RemoteExecParams execParams)
        {
            CompleteRestore(execParams);
        }
    }
}
