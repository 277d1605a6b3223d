/*
 * Restores chosen files from one volume of a backed-up virtual machine disk. RunBackupWork
 * connects to the destination, sets the decryption password and opens the host connection. It then
 * resolves the VM version at the plan's point in time and requires every item to name the same
 * disk and volume. The disk is opened through a block locator, the volume is found by its index
 * name and its file system is detected. Each item's path is collected, and the base class restores
 * them. Status moves from Preparing to Running to Success. diskName and volumeName are set during
 * the run and feed GetPathPattern.
 */
using System;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Client.SG.MBS;
using DiscUtils;
using DiscUtils.Ntfs;

internal class VmFileLevelRestoreTask : FileSystemCopyBase
{
    private readonly VmFileLevelRestorePlan plan;
    private HostConnection hostConnection;
    private string diskName;
    private string volumeName;

    public VmFileLevelRestoreTask(VmFileLevelRestorePlan plan)
        : base(plan, plan.Destination, plan.OverwriteExisting)
    {
        this.plan = plan;
    }

    protected override void RunBackupWork()
    {
        Status().Save(ExecutionStatus.Preparing);
        EngineSettings.Instance.FindShareAndConnect(plan.Destination);
        AppHost.Instance.Settings.AdvancedOptions.DecryptionPassword = plan.EncryptionPassword;
        PrepareBackup();
        // ESXi hosts go through HostConnectionFactory and other hosts through
        // HostConnection.Create. The flag is true unless the connection is restore-only.
        hostConnection = plan.HostType == HostType.ESXi ? HostConnectionFactory.Create(PlanConnection, !PlanConnection.IsRestoreOnly) : HostConnection.Create(PlanConnection, !PlanConnection.IsRestoreOnly);

        BrowserItem vmVersion = hostConnection.GetHost(plan.HostName).GetVMData(plan.VmName).GetVersion(plan.PointInTime);
        string[][] itemLocations = plan.Items.Select(item => SplitLocation(item)).ToArray();

        // With no items, the method returns after Preparing, and no Success status is saved.
        if (!itemLocations.Any())
        {
            return;
        }

        // Items from more than one disk or volume are rejected, because only one volume is opened
        // per run.
        if (itemLocations.Select(location => JoinLocation(location)).Distinct().Count() != 1)
        {
            throw new NotSupportedException(LocalizedStrings.Messages.IH());
        }

        diskName = itemLocations.First()[0];
        volumeName = itemLocations.First()[1];

        var keyProvider = new EncryptionKeyProvider(plan.EncryptionPassword);
        // The locator reads disk blocks from the chosen restore point's files, decrypting them
        // with the plan password.
        DiskFileLocator fileLocator = new DiskFileLocator(Connection(), keyProvider, vmVersion.GetFiles().ToList(), CancelToken, plan.SkipLostRevisions);
        // The disk owns its block reader, and both are released when the run ends or throws.
        using VirtualDisk virtualDisk = BlockUploadStreamFactory.OpenDisk(diskName, fileLocator);
        // A disk that cannot be opened from the backup files is fatal.
        if (virtualDisk == null)
        {
            throw new DiskImageFatalException(string.Format(LocalizedStrings.Messages.fZ(), diskName));
        }

        var volumeManager = new VolumeManager(virtualDisk);
        var i = 0;
        // Each volume is named by formatting its index through the IJ pattern, with the first
        // volume as index 0, and that name is compared with volumeName. The counter advances once
        // per volume examined until a match stops the search.
        var logicalVolumeInfo = volumeManager.GetLogicalVolumes().FirstOrDefault(volume => string.Format(LocalizedStrings.Messages.IJ(), i++) == volumeName);
        if (logicalVolumeInfo == null)
        {
            throw new System.IO.FileNotFoundException(volumeName);
        }

        // Only the first detected file system is used.
        FileSystemInfo[] fileSystems = FileSystemManager.DetectFileSystems(logicalVolumeInfo.Open()).ToArray();
        if (fileSystems.Length > 0)
        {
            FileSystemInfo fileSystemInfo = fileSystems[0];
            var fileSystem = fileSystemInfo.Open(logicalVolumeInfo);
            var ntfsOptions = fileSystem.Options as NtfsOptions;
            if (ntfsOptions != null)
            {
                // Hidden and system NTFS entries are made visible so that items pointing at them
                // can still be collected.
                ntfsOptions.HideHiddenFiles = false;
                ntfsOptions.HideSystemFiles = false;
            }

            foreach (string item in plan.Items)
            {
                // The path inside the file system is the item without its disk and volume
                // segments, joined with the ba separator. For example, A\B\dir\f.txt keeps dir and
                // f.txt.
                CollectPath(fileSystem, string.Join(LocalizedStrings.Messages.ba(), item.Split('\\').Skip(2)), new PlanItem(item));
            }
        }
        else
        {
            throw new DiskImageFatalException(string.Format(LocalizedStrings.Messages.Ih(), volumeName));
        }

        // The total count comes from the items the runner collected, before any are restored.
        Status().TotalScannedFileCount = EnsureRunner().Count;
        Status().Description = LocalizedStrings.Messages.FD();
        Status().Save(ExecutionStatus.Running);
        RestoreCollectedItems();
        Status().Save(ExecutionStatus.Success);
    }

    protected override BackupObjectTypes GetBackupObjectType()
    {
        return BackupObjectTypes.BBDiskImageItemsPlan;
    }

    protected override string GetPathPattern()
    {
        return string.Join(LocalizedStrings.Messages.II(), new[] {diskName, volumeName});
    }

    private static string[] SplitLocation(string item)
    {
        string[] parts = item.Split('\\');
        // An item with fewer than two segments cannot name a disk and volume, so it is rejected
        // with the Ii message followed by the item.
        if (parts.Length < 2)
        {
            throw new NotSupportedException(LocalizedStrings.Messages.Ii() + item);
        }
        return parts.Take(2).ToArray();
    }

    private static string JoinLocation(string[] location)
    {
        return string.Join(LocalizedStrings.Messages.ba(), location);
    }
}
