// Stand-in for a physical disk read through VSS: a disk is a raw image file in the disk folder; shadow copies are no-ops on the file.
using System;
using System.Collections.Generic;
using System.IO;
using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine
{
    public class DiskImageDisk : IDisposable
    {
        private readonly string imagePath;
        private readonly DiskInfoCommunication info;
        private readonly List<VolumeInfo> volumes;

        public DiskImageDisk(string imagePath, DiskInfoCommunication info, List<VolumeInfo> volumes)
        {
            this.imagePath = imagePath;
            this.info = info;
            this.volumes = volumes;
        }

        public Guid GetId()
        {
            return info.DiskId;
        }

        public Guid GetDiskId()
        {
            return info.DiskId;
        }

        public Guid GetDiskGuid()
        {
            return info.DiskId;
        }

        public DiskInfoCommunication GetDiskInfo()
        {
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
            return folderName + "/" + info.DiskId.ToString("D") + "/mbr";
        }

        public string GetVolumeCloudFolder(VolumeInfo volume, string folderName)
        {
            return VolumePathResolver.A(info.DiskId, folderName, volume.FileSystemType, volume.Identity, false);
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
            if (!File.Exists(imagePath))
            {
                throw new FileNotFoundException(imagePath);
            }
        }

        public void CreateShadow(bool useVss, bool disableDasdIo, Guid vssProviderId, bool usePersistentVss)
        {
            Prepare(useVss, disableDasdIo, vssProviderId, usePersistentVss);
        }

        public void ReleseShadow()
        {
        }

        public Stream GetMbrStreamReader(StreamReadOption option)
        {
            throw new NotImplementedException();
        }

        public Stream GetVolumeFileStream(VolumeInfo volume, List<FileExcludeRule> excludeRules, StreamReadOption option)
        {
            throw new NotImplementedException();
        }

        public Stream GetSectorsBitmapStreamReader(PhysycalDiscInfo disc, StreamReadOption option)
        {
            throw new NotImplementedException();
        }

        public SparseStream GetBitLockerShadowStream(VolumeInfo volume)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
        }
    }
}
