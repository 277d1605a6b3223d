/*
 * Restores an EC2 virtual machine backup into AWS in one of three ways: as a new instance built
 * from the backed-up snapshots, as data volumes attached to an existing instance, or as a
 * file-level restore run by a remote VM. RunBackupWork resets status, prepares the runner, and
 * sets the tag values that TagResource reads. It then downloads and deserializes the backup
 * metafile into m_ec2RestoreData and dispatches on the plan's restore type. The EC2 paths share
 * one API client and one region-bound connection, and they block in WaitUntil, which polls a
 * condition until it holds or the cancel token fires. Volumes come from snapshots either directly
 * or through a temporary instance, and ReStoreDataDisks then attaches them under consecutive
 * device letters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.DiskImage.EC2;
using TorbeRo.Backup.Engine.DiskImage.RemoteRestore;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Client.SG.MBS;
using TorbeRo.S3Client.EC2;
using TorbeRo.S3Client.EC2.XmlSyntax;
using Messages = LocalizedStrings.Messages;

/// <summary>
/// Runs a restore plan whose source is an EC2 instance backup, turning the backed-up snapshot list
/// into volumes, images, instances or a remote file-level restore.
/// </summary>
internal class CloudVMRestoreEC2Runner : CloudRestoreEngine
{
	private readonly CloudVMRestoreEC2Plan m_ec2Plan;
	private readonly Ec2Client m_ec2ClientFactory;
	private readonly Ec2ApiClient m_ec2Cli;
	private readonly Ec2Connection m_ec2ConnectionInfo;
	/// <summary>
	/// Filled by GetEC2BackupInfo in RunBackupWork before any restore path runs; every path reads
	/// its snapshot list and instance details.
	/// </summary>
	private CloudVMBackupEC2Data m_ec2RestoreData;
	/// <summary>
	/// Assigned only in DataRestoreToAnotherVM, so its catch and finally blocks can see it still
	/// null if that method fails before building the plan.
	/// </summary>
	private Plan m_localCopyPlan;

	public CloudVMRestoreEC2Runner(CloudVMRestoreEC2Plan plan)
		: base(plan)
	{
		m_ec2Plan = plan;
		m_ec2ClientFactory = new Ec2Client(new ClientConfigFactory(), m_ec2Plan.RestoreToEC2);
		m_ec2Cli = m_ec2ClientFactory.CreateApiClient();
		// The connection is bound to the region named in RestoreToEC2, so every EC2 call below
		// targets that region.
		m_ec2ConnectionInfo = m_ec2ClientFactory.GetEndpointBuilder().SetRegionName(m_ec2Plan.RestoreToEC2.RegionName).Build();
	}

	protected override void RunBackupWork()
	{
		Status().Save(default(ExecutionStatus));

		SetDefaultChunkSize();
		PrepareBackup();
		base.EnsureRunner();

		Status().Save(ExecutionStatus.CalcTotalObjects);

		Runner.SetPlanName(m_ec2Plan.Destination);

		// The name and plan tags are set here before any resource is created, because TagResource
		// reads them for every resource.
		if (m_ec2Plan.RestoreToEC2 != null)
		{
			m_ec2Plan.RestoreToEC2.InstancePlanTag = m_ec2Plan.Name;
			m_ec2Plan.RestoreToEC2.InstanceNameTag = Plan().GetActualConnection().BackupPath + Messages.InstanceNameSuffix();
		}

		// Must precede the switch, because all three restore paths read m_ec2RestoreData through
		// GetSnapshotInfos.
		m_ec2RestoreData = GetEC2BackupInfo();
		// The password goes into application-wide settings after the metafile has already been
		// downloaded, so it serves the later restore work.
		AppHost.GetInstance().GetSettings().AdvancedOptions.DecryptionPassword = CurrentRestorePlan.EncryptionPassword;

		Runner.SetDownloadWithRetry(true);

		switch (m_ec2Plan.RestoreTypeEC2)
		{
			case CloudVMRestoreEC2Type.New:
				DataRestoreToNewVM();
				break;
			case CloudVMRestoreEC2Type.ExistedEcs:
				DataRestoreToExistEC2();
				break;
			case CloudVMRestoreEC2Type.RemoteRestore:
				DataRestoreToAnotherVM();
				break;
			default:
				// Any restore type other than the three handled ones stops the run before any AWS
				// resource is created.
				throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Finds the root volume's snapshot through the backed-up root device mapping. With VSS, it
	/// first rebuilds volumes on a temporary instance and imports the restored system volume as the
	/// image. Otherwise it reuses the recorded image or imports the system snapshot, creating the
	/// remaining data volumes directly. It then optionally launches an instance and attaches those
	/// volumes from letter b. If no root mapping or no selected system snapshot is found, it
	/// returns early and leaves any volumes already created unattached.
	/// </summary>
	private void DataRestoreToNewVM()
	{
		Status().Save(ExecutionStatus.Prepare);
		List<CloudVMBackupEC2SnapshotData> snapshotDatas = GetSnapshotInfos();
		BlockDeviceMapping systemBlockDeviceMapping = m_ec2RestoreData.InstanceDetails.blockDeviceMappings
			.FirstOrDefault(b => b.deviceName == m_ec2RestoreData.InstanceDetails.rootDeviceName);
		// The null check inside the predicate makes systemSnapshotData null whenever no root
		// mapping was found.
		var systemSnapshotData = snapshotDatas.FirstOrDefault(p => systemBlockDeviceMapping != null && p.VolumeId == systemBlockDeviceMapping.ebs.volumeId);

		List<string> createdVolumes = null;
		if (m_ec2Plan.IsConsistentVssSnapshot)
		{
			createdVolumes = ReStoreDataDisksWithVss(snapshotDatas);

			if (createdVolumes.Any() && systemBlockDeviceMapping != null && systemSnapshotData != null)
			{
				// Picks, among the volumes the temporary instance produced, the one restored from
				// the system snapshot.
				Volume systemVolume = m_ec2Cli.DescribeVolumes(m_ec2ConnectionInfo, createdVolumes.ToArray(), CancelToken)
					.FirstOrDefault(v => v.snapshotId == systemSnapshotData.SnapshotId);
				if (systemVolume != null)
				{
					WaitUntil(() => m_ec2Cli.DescribeVolumes(m_ec2ConnectionInfo, new[] { systemVolume.volumeId }, CancelToken).All(
						v => v.volumeId == systemVolume.volumeId && v.status == Messages.AvailableStatus()));
					// Dropped from the list so it is neither attached to the new instance as a
					// data disk nor reported as a created volume; it is only used as the image
					// source.
					createdVolumes.Remove(systemVolume.volumeId);

					Logger.Info(Messages.LogCreatingSnapshot(), systemVolume.volumeId);
					var fileName = String.Format(Messages.SnapshotDescriptionFormat(), m_ec2Plan.ID, systemVolume.volumeId);
					// A fresh snapshot of the restored system volume is taken and imported,
					// instead of importing the backed-up snapshot itself.
					var createSnapshotResponse = m_ec2Cli.CreateSnapshot(m_ec2ConnectionInfo, fileName, systemVolume.volumeId, CancelToken);

					WaitUntil(() => m_ec2Cli.DescribeSnapshots(m_ec2ConnectionInfo, new[] { createSnapshotResponse.snapshotId }, CancelToken).Any(
						s => s.snapshotId == createSnapshotResponse.snapshotId && s.status == Messages.CompletedStatus()));
					Logger.Info(Messages.LogSnapshotCreated(), createSnapshotResponse.snapshotId);

					Status().Description = String.Format(Messages.CreatingImageFormat(), systemVolume.volumeId);
					Status().Save(ExecutionStatus.Prepare);
					var impImageResponse = m_ec2Cli.ImportImage(m_ec2ConnectionInfo,
						new[] { new ImageDiskContainer { SnapshotId = createSnapshotResponse.snapshotId } }, CancelToken);

					string importedImageId = impImageResponse.imageId;
					// CheckImportImageTask rewrites importedImageId through its out parameter on
					// every poll, so after the wait it holds the id that the finished task
					// reports.
					WaitUntil(() => CheckImportImageTask(impImageResponse.importTaskId, out importedImageId));
					TagResource(importedImageId);
					Logger.Info(Messages.LogImageImported(), importedImageId);
					// Overwriting ImageId makes the image lookup below find this freshly imported
					// image rather than the one recorded in the backup.
					m_ec2RestoreData.ImageId = importedImageId;
				}
			}
		}

		if (systemBlockDeviceMapping == null)
		{
			return;
		}

		Image existingImage = null;
		if (systemSnapshotData != null && !String.IsNullOrEmpty(m_ec2RestoreData.ImageId))
		{
			// Up to five lookups, sleeping three minutes after each miss (including the fifth), so
			// a missing image costs about fifteen minutes before the code falls back to importing
			// the snapshot.
			for (int attempt = 0; attempt < 5; attempt++)
			{
				var images = m_ec2Cli.DescribeImages(m_ec2ConnectionInfo, new Dictionary<string, string> { { Messages.ImageIdFilter(), m_ec2RestoreData.ImageId } }, null, CancelToken).ToList();
				existingImage = images.FirstOrDefault();
				Logger.Trace(Messages.LogImageLookup(), m_ec2RestoreData.ImageId, existingImage == null, images.Count, attempt);
				if (existingImage != null)
				{
					break;
				}
				Thread.Sleep(TimeSpan.FromMinutes(3));
			}
		}

		// The volumes of the snapshots the image maps (an image of the backup) come with the instance.
		string[] imageSnapshots = existingImage == null ? new string[0] : existingImage.blockDeviceMappings.Select(m => m.ebs.snapshotId).ToArray();

		// Because && binds tighter than ||, and the VSS branch always returns a list, this creates
		// volumes exactly when the plan is not a VSS plan. An empty VSS result is not retried
		// here.
		if (createdVolumes == null || !createdVolumes.Any() && !m_ec2Plan.IsConsistentVssSnapshot)
		{
			// Snapshots that the found image already maps are skipped, and ReStoreAllDisks also
			// skips the system volume itself.
			createdVolumes = ReStoreAllDisks(snapshotDatas.Where(p => !imageSnapshots.Contains(p.SnapshotId)).ToList(), systemBlockDeviceMapping);
		}

		// Without the system snapshot in the selection no image or instance is made; volumes
		// created above remain as they are.
		if (systemSnapshotData == null)
		{
			return;
		}

		string imageId;
		if (existingImage == null)
		{
			Status().Description = String.Format(Messages.CreatingImageFormat(), systemSnapshotData.SnapshotId);
			Status().Save(ExecutionStatus.Prepare);
			var impImageResponse = m_ec2Cli.ImportImage(m_ec2ConnectionInfo,
				new[] { new ImageDiskContainer { SnapshotId = systemSnapshotData.SnapshotId } }, CancelToken);
			imageId = impImageResponse.imageId;
			WaitUntil(() => CheckImportImageTask(impImageResponse.importTaskId, out imageId));
		}
		else
		{
			imageId = existingImage.imageId;
		}

		if (m_ec2Plan.IsRunInstance)
		{
			Status().Description = String.Format(Messages.WaitingDiskRestore());
			Status().Save(ExecutionStatus.Prepare);

			// Instance type, key, subnet and the first security group come from the backed-up
			// instance details, so at least one group must be recorded. The volume type comes from
			// the plan, or from the system snapshot size via GetVolumeType.
			var runInstanceResponse = m_ec2Cli.RunInstances(
					m_ec2ConnectionInfo, imageId, m_ec2RestoreData.InstanceDetails.instanceType,
					m_ec2RestoreData.InstanceDetails.keyName, m_ec2RestoreData.InstanceDetails.SecurityGroups.First().groupId,
					m_ec2RestoreData.InstanceDetails.subnetId, m_ec2Plan.RestoreToEC2.AIMRoleName, String.Empty,
					String.Empty, false, m_ec2Plan.RestoreToEC2.VolumeType ?? GetVolumeType(systemSnapshotData.VolumeSize), CancelToken);
			String instanceId = runInstanceResponse.instances.Select(i => i.instanceId).FirstOrDefault();

			Logger.Info(Messages.LogInstanceCreated(), instanceId);

			TagResource(instanceId);

			// Waits only until the instance is no longer pending, which also ends the wait if the
			// instance is not returned at all.
			WaitUntil(() => !m_ec2Cli.DescribeInstances(m_ec2ConnectionInfo, new[] { instanceId }, CancelToken)
				.SelectMany(r => r.instances)
				.Any(i => i.instanceId == instanceId && i.instanceState.code == InstanceStateCodes.Pending));

			// Data volumes go on letters after a, e.g. two volumes become prefix+b and prefix+c.
			const char deviceLetter = 'b';
			// Volumes whose snapshot is already mapped by the image are left out, since the
			// instance gets them from the image.
			ReStoreDataDisks(m_ec2Cli.DescribeVolumes(m_ec2ConnectionInfo, createdVolumes.ToArray(), CancelToken)
				.Where(v => !imageSnapshots.Contains(v.snapshotId)).Select(v => v.volumeId).ToList(), instanceId, deviceLetter);
		}

		TagResource(imageId);

		var sb = new StringBuilder();
		sb.Append(Messages.ImageCreatedPrefix()).Append(imageId);
		if (createdVolumes != null && createdVolumes.Any())
		{
			sb.Append(Messages.VolumesCreatedPrefix());
			foreach (string item in createdVolumes)
			{
				sb.Append(item).Append(Messages.ListSeparator());
			}
			// Drops the last character appended, the one right after the final volume id.
			sb.Remove(sb.Length - 1, 1);
		}

		Status().Description = sb.ToString();
		Status().Save(ExecutionStatus.Prepare);
	}

	/// <summary>
	/// Launches a temporary instance from the plan's temporary AMI with one mapping per snapshot,
	/// starting at device letter f. For example, three snapshots map to prefix+f, prefix+g and
	/// prefix+h. Because deleteOnTermination is false, the volumes outlive the instance. The method
	/// waits until the instance reports terminated and returns the ids of its non-root volumes. The
	/// list is empty if the launch returns no instance.
	/// </summary>
	private List<string> ReStoreDataDisksWithVss(List<CloudVMBackupEC2SnapshotData> snapshotDatas)
	{
		var volumeIds = new List<string>();
		var mappings = new List<BlockDeviceMapping>();
		string devicePrefix = Messages.DevicePrefix();
		char deviceLetter = 'f';
		foreach (CloudVMBackupEC2SnapshotData snapshotData in snapshotDatas)
		{
			mappings.Add(new BlockDeviceMapping
			{
				deviceName = devicePrefix + deviceLetter++,
				ebs = new Ebs
					{
						snapshotId = snapshotData.SnapshotId, deleteOnTermination = false
					}
			});
		}

		String instanceName = Messages.TempInstanceName();
		String instanceDesc = String.Empty;
		var runInstanceResponse = m_ec2Cli.RunInstances(m_ec2ConnectionInfo,
			m_ec2Plan.RestoreToEC2TemporaryInstance.AMI,
			m_ec2Plan.RestoreToEC2TemporaryInstance.GetInstanceTypeOrDefault(),
			Messages.DefaultText(),
			m_ec2Plan.RestoreToEC2TemporaryInstance.SecurityGroupId,
			m_ec2Plan.RestoreToEC2TemporaryInstance.SubnetId,
			m_ec2Plan.RestoreToEC2TemporaryInstance.AIMRoleName,
			instanceName, instanceDesc, true, default(VolumeType?), mappings.ToArray(), CancelToken);

		Instance tempInstance = runInstanceResponse.instances.FirstOrDefault();
		if (tempInstance != null)
		{
			TagResource(tempInstance.instanceId);
			Logger.Info(Messages.LogTempInstanceStarted(), tempInstance.instanceId, tempInstance.blockDeviceMappings.Length);

			tempInstance = m_ec2Cli.DescribeInstances(m_ec2ConnectionInfo, new[] { tempInstance.instanceId }, CancelToken)
				.SelectMany(r => r.instances)
				.FirstOrDefault(i => i.instanceId == tempInstance.instanceId);

			if (tempInstance != null)
			{
				WaitUntil(() =>
				{
					Instance current = m_ec2Cli.DescribeInstances(m_ec2ConnectionInfo, new[] { tempInstance.instanceId }, CancelToken)
						.SelectMany(r => r.instances)
						.FirstOrDefault(i => i.instanceId == tempInstance.instanceId);
					// Volume ids are collected once, on the first poll that finds the instance; if
					// that poll yields no non-root mappings, the next poll tries again.
					if (!volumeIds.Any() && current != null)
					{
						Logger.Info(Messages.LogCollectingVolumes(), tempInstance.blockDeviceMappings.Length);
						foreach (BlockDeviceMapping mapping in current.blockDeviceMappings)
						{
							if (mapping.deviceName != current.rootDeviceName)
							{
								volumeIds.Add(mapping.ebs.volumeId);
							}
						}
					}
					// Only a terminated instance ends the wait; an instance missing from the
					// response keeps the polling going.
					return current != null && current.instanceState.code == InstanceStateCodes.Terminated;
				});
				Logger.Info(Messages.LogTempInstanceTerminated(), tempInstance.instanceId);
			}
		}

		Logger.Info(Messages.LogRestoredVolumes(), String.Join(Messages.VolumeIdSeparator(), volumeIds));
		return volumeIds;
	}

	/// <summary>
	/// Attaches each volume in list order to the instance at prefix+letter, advancing one letter
	/// per volume, e.g. a start of g with two volumes gives g and h. It does not wait for the
	/// attachments to complete.
	/// </summary>
	private void ReStoreDataDisks(List<string> volumeIds, string instanceId, char deviceLetter)
	{
		string devicePrefix = Messages.DevicePrefix();
		foreach (string volumeId in volumeIds)
		{
			Status().Description = String.Format(Messages.AttachingVolumeFormat(), volumeId, instanceId);
			Status().Save(ExecutionStatus.Prepare);

			string deviceName = devicePrefix + deviceLetter++;
			VolumeAttachment attachment = m_ec2Cli.AttachVolume(m_ec2ConnectionInfo, deviceName, instanceId, volumeId, CancelToken);
			Logger.Debug(Messages.LogVolumeAttached(), attachment.volumeId, instanceId);
		}
	}

	/// <summary>
	/// Creates one volume per snapshot in the plan's availability zone, skipping the snapshot of
	/// the system volume when a mapping is given, and tags each one. It then blocks until every
	/// created volume reports the available status. Passing null for the mapping turns every
	/// snapshot into a volume.
	/// </summary>
	private List<string> ReStoreAllDisks(List<CloudVMBackupEC2SnapshotData> snapshotDatas, BlockDeviceMapping systemBlockDeviceMapping)
	{
		var volumeIds = new List<string>();
		foreach (CloudVMBackupEC2SnapshotData snapshotData in snapshotDatas)
		{
			if (systemBlockDeviceMapping == null || snapshotData.VolumeId != systemBlockDeviceMapping.ebs.volumeId)
			{
				// A size that does not parse as a whole number becomes 0 here and in
				// GetVolumeType.
				var ec2VolumeSize = GetEC2VolumeSize(snapshotData.VolumeSize);
				string description = String.Format(Messages.CreatingVolumeFormat(), snapshotData.SnapshotId, ec2VolumeSize);
				Status().Description = description;
				Status().Save(ExecutionStatus.Prepare);
				Logger.Debug(description);

				var createVolumeResponse = m_ec2Cli.CreateVolume(m_ec2ConnectionInfo, snapshotData.SnapshotId, m_ec2Plan.RestoreToEC2.AvailabilityZone, ec2VolumeSize, null, null, null, GetVolumeType(snapshotData.VolumeSize), CancelToken);
				string volumeId = createVolumeResponse.volumeId;
				volumeIds.Add(volumeId);
				TagResource(volumeId);
				Logger.Debug(Messages.LogVolumeCreated(), volumeId);
			}
		}

		WaitUntil(() => m_ec2Cli.DescribeVolumes(m_ec2ConnectionInfo, volumeIds.ToArray(), CancelToken).All(v => v.status == Messages.AvailableStatus()));
		Logger.Debug(Messages.LogVolumesCreatedCount(), volumeIds.Count);
		return volumeIds;
	}

	/// <summary>
	/// When the plan lists snapshot ids, keeps matching metafile entries in the plan's order,
	/// silently dropping ids the metafile lacks; repeated ids are added repeatedly. With no ids
	/// listed, it restores every snapshot in the metafile.
	/// </summary>
	private List<CloudVMBackupEC2SnapshotData> GetSnapshotInfos()
	{
		var snapshotDatas = new List<CloudVMBackupEC2SnapshotData>();
		if (m_ec2Plan.SnapshotIds != null && m_ec2Plan.SnapshotIds.Length > 0)
		{
			foreach (var snapshotId in m_ec2Plan.SnapshotIds)
			{
				var snapshotData = m_ec2RestoreData.Snapshots.FirstOrDefault(s => s.SnapshotId == snapshotId);
				if (snapshotData != null)
				{
					snapshotDatas.Add(snapshotData);
				}
			}
		}
		else
		{
			snapshotDatas = m_ec2RestoreData.Snapshots.ToList();
		}

		Logger.Debug(Messages.LogSnapshotCount(), snapshotDatas.Count);
		return snapshotDatas;
	}

	/// <summary>
	/// Evaluates the condition at most once every five minutes but checks for cancellation every
	/// five seconds, so a cancel is noticed within seconds. There is no timeout. A cancellation
	/// seen after the condition is met still throws.
	/// </summary>
	protected void WaitUntil(ConditionCheck condition)
	{
		var checkInterval = TimeSpan.FromMinutes(5);
		// Starting one interval in the past makes the first comparison exceed checkInterval, so the
		// condition is evaluated right away instead of after five minutes.
		var lastCheck = DateTime.Now - checkInterval;
		bool done = false;
		while (!CancelToken.Cancelled && !done)
		{
			if (DateTime.Now - lastCheck > checkInterval)
			{
				done = condition();
				lastCheck = DateTime.Now;
			}
			Thread.Sleep(TimeSpan.FromSeconds(5));
		}

		if (CancelToken.Cancelled)
		{
			throw new DiskImageFatalException(Messages.OperationCancelled());
		}
	}

	/// <summary>
	/// Lists all import tasks (null filter) and picks the one with the given id, throwing if it is
	/// gone. Any status other than active counts as finished. A finished status other than
	/// completed throws with the task's own message. imageID is set on every call, even while the
	/// task is still running.
	/// </summary>
	protected bool CheckImportImageTask(String importId, out string imageID)
	{
		var responses = m_ec2Cli.DescribeImportImageTasks(m_ec2ConnectionInfo, null, CancelToken).ToList();
		var res = responses.FirstOrDefault(r => r.importTaskId == importId);

		if (res == null)
		{
			throw new DiskImageFatalException(String.Format(Messages.ImportTaskNotFound(), importId));
		}

		var message = String.Format(Messages.ImportTaskStatusFormat(),
			res.status, res.statusMessage, res.progress, importId);
		Logger.Trace(message);

		imageID = res.imageId;
		var finished = res.status != Messages.ActiveStatus();
		if (finished && res.status != Messages.CompletedStatus())
		{
			throw new DiskImageFatalException(res.statusMessage);
		}
		return finished;
	}

	/// <summary>
	/// Compares the size in bytes with 1 TiB: "500" or "1024" gives Standard, "2048" gives gp2, and
	/// an unparsable size (0) gives Standard.
	/// </summary>
	protected VolumeType GetVolumeType(String volumeSize)
	{
		var size = GetEC2VolumeSize(volumeSize) * 1024L * 1024L * 1024L;
		const long ssd1TB = 1024L * 1024L * 1024L * 1024L;
		return size <= ssd1TB ? VolumeType.Standard : VolumeType.gp2;
	}

	private static long GetEC2VolumeSize(String volumeSize)
	{
		long size = 0;
		Int64.TryParse(volumeSize, out size);
		return size;
	}

	/// <summary>
	/// Tags with empty values are filtered out, so a resource may get only one tag or none. The
	/// values are the ones RunBackupWork sets before any resource is created.
	/// </summary>
	protected void TagResource(string resourceId)
	{
		Logger.Info(Messages.LogSettingTags(), m_ec2Plan.RestoreToEC2.InstanceNameTag, m_ec2Plan.RestoreToEC2.InstancePlanTag);
		var tags = new[]
		{
			new Tag { key = Messages.NameTagKey(), value = m_ec2Plan.RestoreToEC2.InstanceNameTag },
			new Tag { key = Messages.PlanTagKey(), value = m_ec2Plan.RestoreToEC2.InstancePlanTag }
		};
		m_ec2Cli.CreateTags(m_ec2ConnectionInfo, new[] { resourceId }, tags.Where(tag => !String.IsNullOrEmpty(tag.value)).ToArray(), CancelToken);
	}

	/// <summary>
	/// Finds the metafile entry in storage, picks its version for the plan's point in time,
	/// downloads it into memory and deserializes it. It throws if the entry or that version is
	/// missing. It also stores the result in m_ec2RestoreData.
	/// </summary>
	private CloudVMBackupEC2Data GetEC2BackupInfo()
	{
		var strMetaFile = CloudVMBackupEC2Data.GetMetafilePath;

		Logger.Debug(Messages.LogSearchMetafile(), strMetaFile);

		BackupFileEntry collection = Transfer.Find(strMetaFile);
		if (collection == null)
		{
			throw new Exception(String.Format(Messages.MetafileNotFound(), strMetaFile, m_ec2Plan.PointInTimeUTC));
		}
		BackupVersion objFile = collection.GetForPointInTime(m_ec2Plan.PointInTimeUTC);
		if (objFile == null)
		{
			throw new Exception(String.Format(Messages.MetafileVersionNotFound(), strMetaFile, m_ec2Plan.PointInTimeUTC));
		}

		var stream = new MemoryStream();
		DownloadWithConfiguredRetryPolicy(strMetaFile, objFile, stream);
		// ToArray holds only the written data, not the unused rest of the internal buffer.
		m_ec2RestoreData = SerializeHelper<CloudVMBackupEC2Data>.FromStream(new MemoryStream(stream.ToArray()));

		return m_ec2RestoreData;
	}

	/// <summary>
	/// Runs the metafile download as the only job queued on the shared runner and waits for it,
	/// applying restore throttling limits first when throttling is enabled. A failed job rethrows
	/// its own error, or a generic error when it has none. Exceeding the restore limit fails the
	/// call only while throttling is enabled.
	/// </summary>
	private void DownloadWithConfiguredRetryPolicy(string fileName, BackupVersion objFile, Stream outputStream)
	{
		var stgDownloadOperation =
			new BackupMetafileDownload(fileName, outputStream, Messages.DefaultText(), objFile,
										objFile.CompressedSize);

		if (EnvironmentInfo.IsThrottlingEnabled())
		{
			Runner.SetBaseLimit(RestoreAvailable);
			Runner.SetRestoreLimit(Limits.RestoreLimit);
			Runner.SetLimitIsSet(false);
		}

		Runner.Enqueue(stgDownloadOperation);
		Runner.RunAll();

		if (Runner.GetFailedJobs().Contains<IJob>(stgDownloadOperation))
		{
			if (stgDownloadOperation.GetError() != null)
			{
				throw stgDownloadOperation.GetError();
			}
			throw new Exception(String.Format(Messages.MetafileDownloadFailed(), fileName));
		}

		if (Runner.IsRestoreLimitExceeded())
		{
			if (EnvironmentInfo.IsThrottlingEnabled())
			{
				throw new Exception(String.Format(Resources.strRestoreQuotaLimitExceeded, SizeFormatter.Format(Limits.RestoreLimit)));
			}
		}
	}

	protected void SetDefaultChunkSize()
	{
		m_ec2ClientFactory.GetSettings(false).SetChunkSize(-1L);
	}

	/// <summary>
	/// Creates volumes from the selected snapshots, via the temporary instance when VSS is on, and
	/// attaches them to the target instance after its highest used device letter. Unlike the
	/// new-instance path, an empty VSS result falls back to ReStoreAllDisks, and the null mapping
	/// there makes the system snapshot a volume too.
	/// </summary>
	private void DataRestoreToExistEC2()
	{
		Status().Save(ExecutionStatus.Prepare);
		var instances = m_ec2Cli.DescribeInstances(m_ec2ConnectionInfo, new[] { m_ec2Plan.TargetInstanceId }, CancelToken);
		// First() requires the describe call to return at least one reservation; an empty response
		// throws before the not-found check.
		var restoreDataInst = instances.First().instances.FirstOrDefault(instance => instance.instanceId == m_ec2Plan.TargetInstanceId);
		if (restoreDataInst == null)
		{
			throw new Exception(String.Format(Messages.InstanceNotFound(), m_ec2Plan.TargetInstanceId));
		}
		var snapshotDatas = GetSnapshotInfos();

		List<string> createdVolumeIds = null;
		if (m_ec2Plan.IsConsistentVssSnapshot)
		{
			createdVolumeIds = ReStoreDataDisksWithVss(snapshotDatas);
		}

		if (createdVolumeIds == null || !createdVolumeIds.Any())
		{
			createdVolumeIds = ReStoreAllDisks(snapshotDatas, null);
		}

		string systemDevicePrefix = Messages.DevicePrefix();
		char deviceLetter = 'b';
		// Scans for the highest final character among device names with the prefix, starting from
		// b. For example, prefix+a and prefix+f give f, so attaching starts at g; a name ending in
		// a digit never wins, since digits sort below b.
		foreach (var blockDeviceMapping in restoreDataInst.blockDeviceMappings)
		{
			if (blockDeviceMapping.deviceName.StartsWith(systemDevicePrefix))
			{
				var letter = blockDeviceMapping.deviceName[blockDeviceMapping.deviceName.Length - 1];
				if (deviceLetter < letter)
				{
					deviceLetter = letter;
				}
			}
		}

		Logger.Debug(Messages.LogLastDeviceName(), systemDevicePrefix + deviceLetter);

		++deviceLetter;

		ReStoreDataDisks(createdVolumeIds, restoreDataInst.instanceId, deviceLetter);
	}

	/// <summary>
	/// Builds a local copy plan for the file-level restore and acquires licence usage for it. It
	/// reuses the saved remote VM when that VM is still available, or else creates a new one.
	/// Polling goes through WaitForRemoteExecution, and the method then acts on the outcome. On any
	/// exception it logs, drops the saved VM parameters and rethrows. The finally block releases
	/// licence usage on every exit.
	/// </summary>
	private void DataRestoreToAnotherVM()
	{
		try
		{
			var snapshotDatas = GetSnapshotInfos();
			if (snapshotDatas == null || !snapshotDatas.Any())
			{
				throw new Exception(Messages.NoSnapshots());
			}

			var token = String.Format(Messages.TransferTokenFormat(), EngineSettings.MBSEndpointBase);
			Logger.Info(Messages.LogTransferToken(), token);

			String destintation = BackupPathHelper.Combine(EngineSettings.Instance.MBSFolderPath, m_ec2Plan.CustomPathFileLevelRestore);
			m_localCopyPlan = new Plan
			{
				UseBlockLevelUpload = false,
				ConnectionID = m_ec2Plan.ConnectionID,
				BackupEmptyFolders = true,
				BackupNTFSPermissions = true,
				ExcludeFodlerList = m_ec2Plan.ExcludeFodlerList,
				IsSimple = true,
				Name = Messages.RemoteRestorePlanName(),
				SavePlanInCloud = false,
				Items = m_ec2Plan.Items,
				ExcludedItems = m_ec2Plan.ExcludedItems,
				CustomPath = destintation,
				Actions = new Actions
							{
								Pre = new BackupActionPre
									  {
										  Enabled = true,
										  CommandLine = Messages.PreActionCommandLine(),
										  TerminateOnFailure = true,
										  Arguments = Messages.PreActionArguments(),
									  }
							},
			};

			// A test's SetLicenseBypassed passes this licence use as it passes the base check.
			if (!((BackupRunner2)this).IsLicenseBypassedState())
			{
				LicenseValidator.AcquireUsage(m_localCopyPlan, true);
			}

			var remoteSession = RemoteRestoreFactory.Create(m_ec2Plan, new RemoteRestoreContext(CancelToken));
			Logger.Debug(Messages.LogRemoteSessionCreated(), remoteSession != null, !m_ec2Plan.IsRemoteRestore);

			var executor = remoteSession as IRemoteRestoreExecutor;
			Logger.Debug(Messages.LogRemoteExecutorResolved(), executor != null);
			if (executor == null)
			{
				throw new Exception(Messages.UnexpectedRemoteSession());
			}

			executor.SetSnapshots(snapshotDatas);
			executor.SetPlan(m_localCopyPlan);

			RemoteExecParams execParams = RemoteExecParams.GetRemoteExecuteParams(m_localCopyPlan);

			// Saved parameters are reused only while their VM is still available; otherwise a new
			// remote VM is created.
			if (execParams == null || !remoteSession.IsVmAvailable(execParams))
			{
				execParams = remoteSession.CreateRemoteExecVm();
			}
			// Persisting the parameters against the local plan lets a later run find and reuse
			// this VM through GetRemoteExecuteParams.
			execParams.SaveRemoteExecuteParams(m_localCopyPlan);
			var restoreResult = WaitForRemoteExecution(remoteSession, execParams);

			RemoteExecParams.DeleteRemoteExecParams(m_localCopyPlan);

			Thread.Sleep(TimeSpan.FromMinutes(1));
			// A cancelled restore deletes the remote VM and throws; the catch below logs and
			// rethrows it.
			if (restoreResult == RemoteDiskImageRestoreJob.PollOutcome.Cancelled)
			{
				remoteSession.DeleteRemoteExecVm(execParams);
				throw new OperationCanceledException();
			}
			if (restoreResult == RemoteDiskImageRestoreJob.PollOutcome.Failed)
			{
				throw new DiskImageFatalException(String.Format(Messages.FileLevelRestoreFailed(), execParams.InstanceId));
			}

			// Only an outcome equal to the enum's default value, together with a status stored by
			// polling, kills the VM and submits an operation report built from that status.
			if (restoreResult == default(RemoteDiskImageRestoreJob.PollOutcome) && m_ec2Plan.Status != null)
			{
				remoteSession.KillRemoteRestoreVm(execParams);
				var report = new OperationReport(Connection(), m_ec2Plan.Status.Description, OperationTypes.Restored,
					Messages.DefaultText(),
					m_ec2Plan.Status.UploadedFileSize,
					m_ec2Plan.ID, DateTime.UtcNow, (int)m_ec2Plan.Status.ElapsedTime.TotalSeconds);
				ErrorReporter.Submit(report);
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ex);
			RemoteExecParams.DeleteRemoteExecParams(m_localCopyPlan);
			throw;
		}
		finally
		{
			LicenseValidator.ReleaseUsage(m_localCopyPlan);
		}
	}

	/// <summary>
	/// Polls the remote restore until it stops running. A poll that throws is logged and leaves
	/// loopState unchanged, so polling continues. While running, an unavailable VM returns Failed;
	/// otherwise the loop sleeps for the session's interval in seconds. Cancellation right after a
	/// poll stops the remote backup before returning Cancelled, while cancellation after the sleep
	/// returns Cancelled without stopping it. A null status ends the loop with Completed.
	/// </summary>
	protected RemoteDiskImageRestoreJob.PollOutcome WaitForRemoteExecution(IRemoteRestoreSession remoteSession, RemoteExecParams execParams)
	{
		bool loopState = true;
		do
		{
			try
			{
				loopState = PollFileLevelRestore(remoteSession, execParams);

				if (CancelToken != null && CancelToken.Cancelled)
				{
					remoteSession.StopBackup(execParams);
					return RemoteDiskImageRestoreJob.PollOutcome.Cancelled;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(Messages.LogWaitRemoteRestoreError(), ex);
			}

			if (loopState)
			{
				if (!remoteSession.IsVmAvailable(execParams))
				{
					return RemoteDiskImageRestoreJob.PollOutcome.Failed;
				}
				var timeOut = remoteSession.StatusCheckInterval();
				Thread.Sleep(TimeSpan.FromSeconds(timeOut));
			}

			if (CancelToken != null && CancelToken.Cancelled)
			{
				return RemoteDiskImageRestoreJob.PollOutcome.Cancelled;
			}
		} while (loopState);

		return RemoteDiskImageRestoreJob.PollOutcome.Completed;
	}

	/// <summary>
	/// The remote status object becomes the status of both plans and of this runner, so its fields
	/// are set before SetStatus. It is saved unconditionally on every poll. The return value is the
	/// status's IsRunning flag, or false when no status came back.
	/// </summary>
	private bool PollFileLevelRestore(IRemoteRestoreSession remoteSession, RemoteExecParams execParams)
	{
		var loopState = false;
		var status = remoteSession.GetStatus(execParams);

		if (status != null)
		{
			Logger.Info(Messages.RemoteStatusFormat(), status.Mode, status.Description, status.Speed, status.BytesSent);

			if (status.Error != null)
			{
				Logger.Info(Messages.RemoteErrorFormat(), status.Error.Message);
			}

			status.NoRecalcSpeedOnUpdate = true;
			status.PlanID = m_ec2Plan.ID;
			if (String.IsNullOrEmpty(status.PlanFolder))
			{
				status.PlanFolder = Messages.DefaultPlanFolder();
			}
			m_ec2Plan.Status = m_localCopyPlan.Status = status;
			SetStatus(status);
			Status().SaveAlways();

			loopState = status.IsRunning;
		}
		else
		{
			Status().Description = Messages.RemoteExecFailed();
			Status().SaveAlways();
			Logger.Info(Messages.LogRemoteExecNotRunning());
		}

		return loopState;
	}

	protected override BackupObjectTypes GetBackupObjectType()
	{
		return BackupObjectTypes.Instance;
	}

	/// <summary>
	/// Condition polled by WaitUntil; returning true ends the wait.
	/// </summary>
	protected delegate bool ConditionCheck();
}
