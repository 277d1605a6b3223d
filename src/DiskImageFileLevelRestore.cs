/*
 * Restores chosen files from a disk image backup by opening each backed-up volume as a read-only
 * stream and browsing the file system found on it. RunBackupWork first downloads the image
 * metadata through DownloadFile, picks a block-level or file-based restorer from that metadata,
 * then resolves the disk and volume for each plan item, opens the volume stream and file system,
 * and collects the item's paths. After every item is collected, the gathered entries are restored
 * in one pass. The two dictionaries are shared per-volume caches, so a volume used by several
 * items is opened once, and the finally block disposes every cached file system before any cached
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.DiskImage.blocklevel;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Client.SG.MBS;
using DiscUtils;
using DiscUtils.Ntfs;
using DiscUtils.Streams;

internal class DiskImageFileLevelRestore : FileSystemCopyBase
{
	private RestoreDiskImagePlan plan;
	private DiskImageBackupData backupData;
	/// <summary>
	/// Volume streams cached per volume by OpenVolumeStream; entries live until the finally block
	/// in RunBackupWork disposes them.
	/// </summary>
	private Dictionary<VolumeInfoCommunication, SparseStream> volumeStreams = new Dictionary<VolumeInfoCommunication, SparseStream>();
	/// <summary>
	/// File systems mounted over the cached streams, filled by OpenFileSystem and disposed before
	/// the streams they read from.
	/// </summary>
	private Dictionary<VolumeInfoCommunication, DiscFileSystem> fileSystems = new Dictionary<VolumeInfoCommunication, DiscFileSystem>();

	public DiskImageFileLevelRestore(RestoreDiskImagePlan restorePlan) : base(restorePlan, restorePlan.Destination, restorePlan.OverwriteExisting)
	{
		plan = restorePlan;
	}

	protected override bool HasDeduplication
	{
		get { return true; }
	}

	protected override bool IsNotificationAllowed
	{
		get { return false; }
	}

	protected override BackupObjectTypes GetBackupObjectType()
	{
		return BackupObjectTypes.DiskImageBackup;
	}

	protected override void RunBackupWork()
	{
		PrepareBackup();
		((CloudRestoreEngine)this).EnsureRunner();
		Status().Save(ExecutionStatus.Preparing);
		if (Transfer.GetConnection() is FileSystemConnection)
		{
			EngineSettings.Instance.FindShareAndConnect(((FileSystemConnection)Transfer.GetConnection()).PathForShareConnect);
		}
		ErrorReporter.OpenHistory();
		// The metadata has to be loaded first, because its BlockLevelBackup flag decides which
		// restorer is built below.
		backupData = LoadDiskImageMetadata();
		// The password goes into the shared advanced options before any volume stream is opened by
		// the restorer.
		AppHost.Instance.Settings.AdvancedOptions.DecryptionPassword = CurrentRestorePlan.EncryptionPassword;
		DiskRestorer restorer;
		if (!backupData.BlockLevelBackup)
		{
			restorer = new FileRestoreJob(Transfer, backupData, PlanConnection, CancelToken);
		}
		else
		{
			restorer = new BlockLevelRestoreOperation(Transfer, backupData, History, PlanConnection, new EncryptionKeyProvider(CurrentRestorePlan.EncryptionPassword), plan.SkipLostRevisions, CancelToken, true);
		}
		Status().Description = LocalizedStrings.Messages.FC();
		Status().Save(ExecutionStatus.Running);
		try
		{
			foreach (PlanItem item in plan.Items)
			{
				Guid? diskKey = VolumePathResolver.FindDiskId(item.Path, backupData.DiskInfo);
				// An item whose path matches no backed-up disk aborts the whole run; the finally
				// block still releases whatever was already opened.
				if (!diskKey.HasValue)
				{
					throw new Exception(string.Format(LocalizedStrings.Messages.Fc(), item.Path));
				}
				VolumeInfoCommunication volume = VolumePathResolver.FindVolume(diskKey.Value, item.Path, backupData.DiskInfo);
				string fsContainerDstPath = VolumePathResolver.VolumeImage(diskKey.Value, HistoryPathHelper.DiskImageFolderName, volume.FileSystemType, volume.Identity, volume.IsBitLockerMode);
				SparseStream sparseStream = OpenVolumeStream(volume, fsContainerDstPath, restorer);
				// Only the first detected file system is used, and an item on a volume with none
				// detected is skipped without an error.
				DiscUtils.FileSystemInfo[] fileSystemInfos = DiscUtils.FileSystemManager.DetectFileSystems(sparseStream).ToArray();
				if (fileSystemInfos.Length > 0)
				{
					DiscUtils.FileSystemInfo fsInfo = fileSystemInfos[0];
					DiscFileSystem fileSystem = OpenFileSystem(sparseStream, fsInfo, volume);
					string pathInVolume = VolumePathResolver.PathInVolume(item.Path);
					CollectPath(fileSystem, pathInVolume, item);
				}
				// Interruption is checked after each item, and returning here skips the Success
				// status at the end while the finally block still runs.
				if (InterruptedReason != EngineInterruptedReason.None)
				{
					Logger.Info((object)LocalizedStrings.Messages.Fa());
					Status().Save(ExecutionStatus.Interrupted);
					return;
				}
				// The total is taken from the runner's count after every item, so it grows as
				// items are collected.
				Status().TotalFileCount = base.EnsureRunner().Count;
				Status().Description = LocalizedStrings.Messages.FC();
				Status().Save(ExecutionStatus.Running);
			}
			if (InterruptedReason != EngineInterruptedReason.None)
			{
				Logger.Info((object)LocalizedStrings.Messages.Fa());
				Status().Save(ExecutionStatus.Interrupted);
				return;
			}
			// The destination share is connected only after collection, just before files are
			// written there.
			EngineSettings.Instance.FindShareAndConnect(plan.Destination);
			Status().TotalScannedFileCount = base.EnsureRunner().Count;
			Status().Description = LocalizedStrings.Messages.FD();
			Status().Save(ExecutionStatus.Running);
			RestoreCollectedItems();
		}
		finally
		{
			foreach (DiscFileSystem openedFileSystem in fileSystems.Values)
			{
				try
				{
					openedFileSystem.Dispose();
				}
				catch (Exception ex)
				{
					Logger.Warn((object)LocalizedStrings.Messages.Fd(), ex);
				}
			}
			foreach (SparseStream value in volumeStreams.Values)
			{
				try
				{
					value.Dispose();
				}
				catch (Exception ex2)
				{
					Logger.Warn((object)LocalizedStrings.Messages.Fd(), ex2);
				}
			}
			ErrorReporter.FlushHistory();
		}
		// Reached only when no exception was thrown and no interruption return was taken.
		Status().Save(ExecutionStatus.Success);
	}

	private DiscFileSystem OpenFileSystem(SparseStream stream, DiscUtils.FileSystemInfo fsInfo, VolumeInfoCommunication volume)
	{
		DiscFileSystem fileSystem = null;
		// A volume seen before reuses its mounted file system, so it is opened and configured only
		// once.
		if (!fileSystems.Keys.Contains(volume))
		{
			fileSystem = fsInfo.Open(stream);
			NtfsOptions ntfsOptions = fileSystem.Options as NtfsOptions;
			if (ntfsOptions != null)
			{
				// Hidden and system files are made visible on NTFS so that paths under them can be
				// found and collected.
				ntfsOptions.HideHiddenFiles = false;
				ntfsOptions.HideSystemFiles = false;
			}
			fileSystems.Add(volume, fileSystem);
		}
		else
		{
			fileSystem = fileSystems[volume];
		}
		return fileSystem;
	}

	private SparseStream OpenVolumeStream(VolumeInfoCommunication volume, string containerPath, DiskRestorer restorer)
	{
		if (volumeStreams.ContainsKey(volume))
		{
			return volumeStreams[volume];
		}
		// The stream is opened for reading and cached before it is returned, so the finally
		// block in RunBackupWork disposes it.
		SparseStream stream = restorer.OpenVolume(containerPath, volume, AccessMode.Read, cacheControl);
		volumeStreams.Add(volume, stream);
		return stream;
	}

	private void DownloadFile(string path, Stream target)
	{
		// The entry's version is chosen at the plan's point in time, and a missing entry or
		// version throws with the path and that time.
		BackupFileEntry entry = Transfer.GetFileEntry(path);
		if (entry == null)
		{
			throw new Exception(string.Format(LocalizedStrings.Messages.dQ(), path, plan.PointInTimeUTC));
		}
		BackupVersion version = entry.FindVersion(plan.PointInTimeUTC);
		if (version == null)
		{
			throw new Exception(string.Format(LocalizedStrings.Messages.dq(), path, plan.PointInTimeUTC));
		}
		BackupMetafileDownload download = new BackupMetafileDownload(path, target, LocalizedStrings.Messages.Bn(), version, version.CompressedSize);
		if (EnvironmentInfo.ad())
		{
			Runner.A(RestoreAvailable);
			Runner.a(Limits.RestoreLimit);
			Runner.c(false);
		}
		// The download job runs synchronously on the shared runner, so target holds the data once
		// Run returns.
		Runner.Add(download);
		Runner.Run();
		if (Runner.GetFailedJobs().Contains(download))
		{
			// A failed job rethrows its own error when it has one, otherwise a generic message
			// naming the path.
			if (download.GetError() != null)
			{
				throw download.GetError();
			}
			throw new Exception(string.Format(LocalizedStrings.Messages.cS(), path));
		}
		// Even a successful download throws when the restore limit check reports it was exceeded.
		if (Runner.G() && EnvironmentInfo.ad())
		{
			throw new Exception(string.Format(Resources.strRestoreQuotaLimitExceeded, SizeFormatter.Format(Limits.RestoreLimit)));
		}
	}

	private DiskImageBackupData LoadDiskImageMetadata()
	{
		MemoryStream memoryStream = new MemoryStream();
		DownloadFile(DiskImageBackupData.GetDiskImageMetadataPath(), memoryStream);
		// A new stream over the filled buffer is read from position zero, since the first stream's
		// position is left at its end after the download.
		return SerializeHelper<DiskImageBackupData>.FromStream(new MemoryStream(memoryStream.GetBuffer()));
	}

	protected override string GetPathPattern()
	{
		return LocalizedStrings.Messages.FE();
	}
}
