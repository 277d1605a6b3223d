// Stand-in for the Amazon EC2 API and instance metadata: objects are XML files (and raw <id>.img data) in the EngineSettings.Ec2Folder folder; every call ends in its final state at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.S3Client.EC2.XmlSyntax;

namespace TorbeRo.Backup.Engine
{
    public class Ec2ApiClient
    {
        private static string Folder(string kind)
        {
            string path = Path.Combine(EngineSettings.Instance.Ec2Folder, kind);
            Directory.CreateDirectory(path);
            return path;
        }

        private static string FileOf(string kind, string id, string extension = ".xml")
        {
            return Path.Combine(Folder(kind), id + extension);
        }

        private static T Load<T>(string kind, string id)
        {
            using (var stream = File.OpenRead(FileOf(kind, id)))
            {
                return SerializeHelper<T>.FromStream(stream);
            }
        }

        private static IEnumerable<T> LoadAll<T>(string kind, string[] ids)
        {
            return (ids ?? Directory.GetFiles(Folder(kind), "*.xml").Select(Path.GetFileNameWithoutExtension).ToArray())
                .Where(id => File.Exists(FileOf(kind, id))).Select(id => Load<T>(kind, id)).ToList();
        }

        private static void Save<T>(string kind, string id, T value)
        {
            SerializeHelper<T>.ToXml(FileOf(kind, id), value);
        }

        private static string NewId(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 17);
        }

        /// <summary>The id of the EC2 instance this program runs on.</summary>
        public static string GetInstanceId(RunCancelToken cancel)
        {
            return File.ReadAllText(Path.Combine(EngineSettings.Instance.Ec2Folder, "instance-id")).Trim();
        }

        public IEnumerable<Reservation> DescribeInstances(Ec2Connection connection, string[] instanceIds, RunCancelToken cancel)
        {
            return new[] { new Reservation { instances = LoadAll<Instance>("instances", instanceIds).ToArray() } };
        }

        /// <summary>
        /// Starts an instance from the image. shutdownTerminates makes the instance terminate when
        /// its system shuts down; blockDeviceMappings, when given, add volumes made from snapshots.
        /// </summary>
        public Reservation RunInstances(Ec2Connection connection, string imageId, string instanceType, string keyName, string securityGroupId,
            string subnetId, string iamRoleName, string instanceName, string instanceDescription, bool shutdownTerminates,
            VolumeType? volumeType, BlockDeviceMapping[] blockDeviceMappings, RunCancelToken cancel)
        {
            Image image = Load<Image>("images", imageId);
            // Given mappings are appended after the image's own, so a device named in both appears
            // twice; EC2 instead lets a mapping passed to RunInstances replace the image's mapping
            // for that device. iamRoleName and instanceDescription are not used.
            var mappings = image.blockDeviceMappings.Select(m => new BlockDeviceMapping { deviceName = m.deviceName, ebs = new Ebs { snapshotId = m.ebs.snapshotId } })
                .Concat(blockDeviceMappings ?? new BlockDeviceMapping[0]).ToArray();
            foreach (BlockDeviceMapping mapping in mappings)
            {
                mapping.ebs.volumeId = CreateVolume(connection, mapping.ebs.snapshotId, null, 0, null, null, null, volumeType ?? VolumeType.Standard, cancel).volumeId;
            }
            // The stand-in's system has nothing to run: an instance that terminates on shutdown ends at once.
            var instance = new Instance
            {
                instanceId = NewId("i"), instanceType = instanceType, keyName = keyName, subnetId = subnetId, rootDeviceName = mappings[0].deviceName,
                blockDeviceMappings = mappings, SecurityGroups = new List<SecurityGroup> { new SecurityGroup { groupId = securityGroupId } },
                instanceState = new InstanceState { code = shutdownTerminates ? InstanceStateCodes.Terminated : InstanceStateCodes.Running },
                tags = string.IsNullOrEmpty(instanceName) ? new Tag[0] : new[] { new Tag { key = "Name", value = instanceName } }
            };
            Save("instances", instance.instanceId, instance);
            return new Reservation { instances = new[] { instance } };
        }

        public Reservation RunInstances(Ec2Connection connection, string imageId, string instanceType, string keyName, string securityGroupId,
            string subnetId, string iamRoleName, string instanceName, string instanceDescription, bool shutdownTerminates,
            VolumeType? volumeType, RunCancelToken cancel)
        {
            return RunInstances(connection, imageId, instanceType, keyName, securityGroupId, subnetId, iamRoleName,
                instanceName, instanceDescription, shutdownTerminates, volumeType, null, cancel);
        }

        public IEnumerable<Volume> DescribeVolumes(Ec2Connection connection, string[] volumeIds, RunCancelToken cancel)
        {
            return LoadAll<Volume>("volumes", volumeIds);
        }

        /// <summary>Creates a volume of sizeGiB from the snapshot in the availability zone.</summary>
        public Volume CreateVolume(Ec2Connection connection, string snapshotId, string availabilityZone, long sizeGiB,
            int? iops, bool? encrypted, string kmsKeyId, VolumeType volumeType, RunCancelToken cancel)
        {
            // A volume's data is always a copy of its snapshot's image file, so a snapshot is
            // required here, while EC2 can also create an empty volume from a size alone.
            // availabilityZone, iops, encrypted, kmsKeyId and volumeType are not stored.
            var volume = new Volume { volumeId = NewId("vol"), snapshotId = snapshotId, status = "available" };
            File.Copy(FileOf("snapshots", snapshotId, ".img"), FileOf("volumes", volume.volumeId, ".img"));
            // A requested size below the snapshot's is raised to the snapshot's size in whole GiB,
            // where EC2 rejects it. For example, a 1.5 GiB image asked at 0 gives 2.
            volume.size = (int)Math.Max(sizeGiB, SizeGiB(FileOf("volumes", volume.volumeId, ".img")));
            Save("volumes", volume.volumeId, volume);
            return volume;
        }

        private static long SizeGiB(string path)
        {
            return Math.Max(1, (new FileInfo(path).Length + (1L << 30) - 1) >> 30);
        }

        public VolumeAttachment AttachVolume(Ec2Connection connection, string deviceName, string instanceId, string volumeId, RunCancelToken cancel)
        {
            Instance instance = Load<Instance>("instances", instanceId);
            if (instance.blockDeviceMappings.Any(m => m.deviceName == deviceName))
            {
                throw new InvalidOperationException("InvalidParameterValue: Attachment point " + deviceName + " is already in use");
            }
            instance.blockDeviceMappings = instance.blockDeviceMappings.Concat(new[] { new BlockDeviceMapping { deviceName = deviceName, ebs = new Ebs { volumeId = volumeId } } }).ToArray();
            Save("instances", instanceId, instance);
            Volume volume = Load<Volume>("volumes", volumeId);
            volume.status = "in-use";
            Save("volumes", volumeId, volume);
            return new VolumeAttachment { volumeId = volumeId, instanceId = instanceId, device = deviceName };
        }

        public CreateSnapshotResponse CreateSnapshot(Ec2Connection connection, string description, string volumeId, RunCancelToken cancel)
        {
            using (var volume = File.OpenRead(FileOf("volumes", volumeId, ".img")))
            {
                return new CreateSnapshotResponse { snapshotId = ImportSnapshot(volume, volumeId, description), volumeSize = SizeGiB(FileOf("volumes", volumeId, ".img")).ToString(), requestId = NewId("r") };
            }
        }

        /// <summary>A snapshot holding the bytes of the content (a volume's, or an uploaded disk's); its id.</summary>
        public string ImportSnapshot(Stream content, string volumeId, string description)
        {
            var snapshot = new TorbeRo.S3Client.EC2.XmlSyntax.Snapshot { snapshotId = NewId("snap"), volumeId = volumeId, status = "completed", progress = "100%", description = description };
            using (var file = File.Create(FileOf("snapshots", snapshot.snapshotId, ".img")))
            {
                content.Position = 0;
                content.CopyTo(file);
            }
            Save("snapshots", snapshot.snapshotId, snapshot);
            return snapshot.snapshotId;
        }

        public IEnumerable<TorbeRo.S3Client.EC2.XmlSyntax.Snapshot> DescribeSnapshots(Ec2Connection connection, string[] snapshotIds, RunCancelToken cancel)
        {
            return LoadAll<TorbeRo.S3Client.EC2.XmlSyntax.Snapshot>("snapshots", snapshotIds);
        }

        public DeleteSnapshotResponse DeleteSnapshot(Ec2Connection connection, string snapshotId, RunCancelToken cancel)
        {
            if (!File.Exists(FileOf("snapshots", snapshotId)))
            {
                throw new InvalidOperationException("InvalidSnapshot.NotFound: " + snapshotId);
            }
            // Deleted even when a registered image still refers to it, where EC2 refuses with
            // InvalidSnapshot.InUse.
            File.Delete(FileOf("snapshots", snapshotId));
            File.Delete(FileOf("snapshots", snapshotId, ".img"));
            return new DeleteSnapshotResponse { requestId = NewId("r") };
        }

        /// <summary>An image of the instance: a new snapshot of its root volume, and the given mappings for the other devices.</summary>
        public CreateImageResponse CreateImage(Ec2Connection connection, string name, string description, string instanceId,
            BlockDeviceMapping[] blockDeviceMappings, bool noReboot, RunCancelToken cancel)
        {
            Instance instance = Load<Instance>("instances", instanceId);
            BlockDeviceMapping root = instance.blockDeviceMappings.First(m => m.deviceName == instance.rootDeviceName);
            // Only the root volume gets a new snapshot, and other devices come solely from
            // blockDeviceMappings, while EC2 by default snapshots every EBS volume attached to the
            // instance. noReboot has no effect.
            var mappings = new[] { new ImageBlockDeviceMapping { deviceName = root.deviceName, ebs = new ImageEbs { snapshotId = CreateSnapshot(connection, description, root.ebs.volumeId, cancel).snapshotId } } }
                .Concat(blockDeviceMappings.Select(m => new ImageBlockDeviceMapping { deviceName = m.deviceName, ebs = new ImageEbs { snapshotId = m.ebs.snapshotId } }));
            return new CreateImageResponse { imageId = SaveImage(mappings), requestId = NewId("r") };
        }

        private static string SaveImage(IEnumerable<ImageBlockDeviceMapping> mappings)
        {
            var image = new Image { imageId = NewId("ami"), blockDeviceMappings = mappings.ToArray() };
            Save("images", image.imageId, image);
            return image.imageId;
        }

        /// <summary>
        /// Images matching every filter (EC2 filter names, e.g. "image-id"); owners, when given,
        /// limits them to images of those accounts.
        /// </summary>
        public IEnumerable<Image> DescribeImages(Ec2Connection connection, Dictionary<string, string> filters, string[] owners, RunCancelToken cancel)
        {
            string imageId;
            // Only the "image-id" filter is applied. Other filters and owners are ignored, so
            // without an image-id every stored image is returned.
            return LoadAll<Image>("images", filters != null && filters.TryGetValue("image-id", out imageId) ? new[] { imageId } : null);
        }

        public DeregisterImageResponse DeregisterImage(Ec2Connection connection, string imageId, RunCancelToken cancel)
        {
            File.Delete(FileOf("images", imageId));
            return new DeregisterImageResponse { Return = true, requestId = NewId("r") };
        }

        /// <summary>Starts an import task that makes an image from the snapshots of the disks.</summary>
        public ImportImageResponse ImportImage(Ec2Connection connection, ImageDiskContainer[] disks, RunCancelToken cancel)
        {
            string imageId = SaveImage(disks.Select((d, i) => new ImageBlockDeviceMapping { deviceName = i == 0 ? "/dev/sda1" : "/dev/sd" + (char)('a' + i), ebs = new ImageEbs { snapshotId = d.SnapshotId } }));
            var task = new ImportImageTask { importTaskId = NewId("import-ami"), imageId = imageId, status = "completed", progress = "100" };
            Save("import-tasks", task.importTaskId, task);
            return new ImportImageResponse { imageId = imageId, importTaskId = task.importTaskId, requestId = NewId("r") };
        }

        /// <summary>The import tasks with the given ids; all of them when importTaskIds is null.</summary>
        public IEnumerable<ImportImageTask> DescribeImportImageTasks(Ec2Connection connection, string[] importTaskIds, RunCancelToken cancel)
        {
            return LoadAll<ImportImageTask>("import-tasks", importTaskIds);
        }

        public void CreateTags(Ec2Connection connection, string[] resourceIds, Tag[] tags, RunCancelToken cancel)
        {
            // An instance keeps its tags in its own file (DescribeInstances returns them); other resources in tags/<id>.txt.
            foreach (string id in resourceIds)
            {
                if (File.Exists(FileOf("instances", id)))
                {
                    Instance instance = Load<Instance>("instances", id);
                    instance.tags = instance.tags.Where(t => tags.All(n => n.key != t.key)).Concat(tags).ToArray();
                    Save("instances", id, instance);
                }
                else
                {
                    // Lines are appended, so tagging a resource again with an existing key adds a
                    // second line, whereas EC2 overwrites the value of a tag with the same key.
                    File.AppendAllLines(FileOf("tags", id, ".txt"), tags.Select(t => t.key + "=" + t.value));
                }
            }
        }
    }
}
