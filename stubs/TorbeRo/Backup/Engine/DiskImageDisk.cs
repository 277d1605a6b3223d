// Stand-in for a physical disk read through VSS: a disk is a raw MBR image file in the DiskImagesFolder setting's folder; shadow copies are no-ops on the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiscUtils.Partitions;
using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine
{
    public class DiskImageDisk : IDisposable
    {
        private readonly string imagePath;
        private readonly DiskInfoCommunication info;
        private readonly List<VolumeInfo> volumes;
        private readonly List<Stream> opened = new List<Stream>();
        private long[][] ranges = new long[0][];

        public DiskImageDisk(string imagePath, DiskInfoCommunication info, List<VolumeInfo> volumes)
        {
            this.imagePath = imagePath;
            this.info = info;
            this.volumes = volumes;
        }

        /// <summary>Reads the MBR partition table of a raw image (none on a blank image): each partition is a volume, the active one the system volume; partition i of disk n is drive C + 4n + i.</summary>
        public static DiskImageDisk Open(string imagePath, uint number)
        {
            using (var disk = new DiscUtils.Raw.Disk(imagePath, FileAccess.Read))
            {
                var info = new DiskInfoCommunication { DiskNumber = number, Enabled = true, PartitionTableType = PartitionTableType.MBR, SCSITargetId = (ushort)number, Model = Path.GetFileName(imagePath) };
                info.DiskId = new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Path.GetFileName(imagePath) + disk.Signature)));
                var volumes = new List<VolumeInfo>();
                var comms = new List<VolumeInfoCommunication>();
                var ranges = new List<long[]>();
                foreach (PartitionInfo p in disk.IsPartitioned ? disk.Partitions.Partitions : new List<PartitionInfo>().AsReadOnly())
                {
                    long start = p.FirstSector * 512, length = p.SectorCount * 512;
                    bool ntfs;
                    using (Stream content = p.Open())
                    {
                        ntfs = DiscUtils.Ntfs.NtfsFileSystem.Detect(content);
                    }
                    bool active = p is BiosPartitionInfo && ((BiosPartitionInfo)p).IsActive;
                    var volume = new VolumeInfo { DiskId = info.DiskId, Identity = "p" + start, Enabled = true, Supported = true, RequiredBySystem = active, FileSystemType = ntfs ? FileSystemType.NTFS : FileSystemType.Unknown };
                    volumes.Add(volume);
                    comms.Add(new VolumeInfoCommunication { DiskId = info.DiskId, Identity = volume.Identity, Enabled = true, IsBoot = active, FileSystemType = volume.FileSystemType, Length = length, Offset = start, BytesPerSector = 512, MountPoints = new[] { (char)('C' + 4 * number + comms.Count) + ":\\" } });
                    ranges.Add(new[] { start, length });
                }
                info.Volumes = comms.ToArray();
                return new DiskImageDisk(imagePath, info, volumes) { ranges = ranges.ToArray() };
            }
        }

        private Stream Range(long start, long length)
        {
            Stream file = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            opened.Add(file);
            return new SubStream(file, Ownership.None, start, length);
        }

        public Guid GetDiskId()
        {
            return info.DiskId;
        }

        public Guid GetDiskGuid()
        {
            return info.DiskId;
        }

        /// <summary>The disk's description: a volume is enabled in it while its VolumeInfo is (the volumes a backup chose).</summary>
        public DiskInfoCommunication GetDiskInfo()
        {
            for (int i = 0; i < volumes.Count; i++)
            {
                info.Volumes[i].Enabled = volumes[i].Enabled;
            }
            return info;
        }

        public DiskInfoCommunication ToDiskinfoDto()
        {
            return info;
        }

        public List<VolumeInfo> GetVolumes()
        {
            return volumes;
        }

        public VolumeInfo GetSystemVolume()
        {
            return volumes.Find(v => v.RequiredBySystem);
        }

        public IEnumerable<PhysycalDiscInfo> GetPhysycalDiscInfos()
        {
            return new[] { new PhysycalDiscInfo { DiskId = info.DiskId, DiskGuid = info.DiskId } };
        }

        public string GetCloudMbrFileName(string folderName)
        {
            return VolumePathResolver.BootRecord(info.DiskId, folderName);
        }

        public string GetVolumeCloudFolder(VolumeInfo volume, string folderName)
        {
            return VolumePathResolver.VolumeImage(info.DiskId, folderName, volume.FileSystemType, volume.Identity, false);
        }

        public string GetCloudSectorsBitmapName(PhysycalDiscInfo disc, string folderName)
        {
            return folderName + "/" + disc.DiskId.ToString("D") + "/sectors";
        }

        public string GetShadowLocalPath(VolumeInfo volume, string folderName)
        {
            return GetVolumeCloudFolder(volume, folderName);
        }

        public void Prepare(bool useVss, bool disableDasdIo, Guid vssProviderId, bool usePersistentVss)
        {
            // Only checks that the image file exists. The four arguments are ignored and no VSS
            // shadow copy is taken, so later reads see the file as it is at read time, not a
            // point-in-time snapshot as VSS gives.
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException(imagePath);
            }
        }

        public void CreateShadow(bool useVss, bool disableDasdIo, Guid vssProviderId, bool usePersistentVss)
        {
            Prepare(useVss, disableDasdIo, vssProviderId, usePersistentVss);
        }

        /// <summary>
        /// Empty body in this stub: with no shadow copy taken there is nothing to release, whereas
        /// releasing a VSS snapshot frees the shadow storage it holds.
        /// </summary>
        public void ReleseShadow()
        {
        }

        /// <summary>The sectors before the first volume: the MBR and the gap after it.</summary>
        public Stream GetMbrStreamReader(StreamReadOption option)
        {
            return Range(0, ranges.Length > 0 ? ranges.Min(r => r[0]) : 512);
        }

        public Stream GetVolumeFileStream(VolumeInfo volume, List<FileExcludeRule> excludeRules, StreamReadOption option)
        {
            long[] range = ranges[volumes.IndexOf(volume)];
            return Range(range[0], range[1]);
        }

        /// <summary>One bit per 512-byte sector of the disk, set for the sectors of the MBR area and of the enabled volumes.</summary>
        public Stream GetSectorsBitmapStreamReader(PhysycalDiscInfo disc, StreamReadOption option)
        {
            long sectors = new FileInfo(imagePath).Length / 512;
            var map = new byte[(sectors + 7) / 8];
            var used = new List<long[]> { new long[] { 0, ranges.Length > 0 ? ranges.Min(r => r[0]) : 512 } };
            used.AddRange(ranges.Where((r, i) => volumes[i].Enabled));
            foreach (long[] r in used)
            {
                for (long s = r[0] / 512; s < (r[0] + r[1]) / 512 && s < sectors; s++)
                {
                    map[s / 8] |= (byte)(1 << (int)(s % 8));
                }
            }
            return new MemoryStream(map, false);
        }

        /// <summary>The volume as read past BitLocker: the image files hold no BitLocker volumes, so the volume itself.</summary>
        public SparseStream GetBitLockerShadowStream(VolumeInfo volume)
        {
            return SparseStream.FromStream(GetVolumeFileStream(volume, null, default(StreamReadOption)), Ownership.None);
        }

        public void Dispose()
        {
            opened.ForEach(s => s.Dispose());
            opened.Clear();
        }
    }
}
