using System;
using DiscUtils;
using DiscUtils.Partitions;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>Runs a check on the file systems of a disk until one of them gives an answer.</summary>
    public static class ResultHelper
    {
        static ResultHelper()
        {
            FileSystemManager.RegisterFileSystems(typeof(DiscUtils.Ntfs.NtfsFileSystem).Assembly);
            FileSystemManager.RegisterFileSystems(typeof(DiscUtils.Fat.FatFileSystem).Assembly);
        }

        public class ExistsResult<T>
        {
            public ExistsResult(bool found, T value)
            {
                Found = found;
                Value = value;
            }

            public bool Found { get; private set; }

            public T Value { get; private set; }
        }

        /// <summary>
        /// Opens each readable file system of the disk (each partition, or the whole disk when it
        /// has no partition table) and returns the value of the first check that finds something;
        /// defaultValue when none does. File systems that cannot be read are skipped.
        /// </summary>
        public static T FindInFileSystems<T>(VirtualDisk disk, Fn<DiscFileSystem, ExistsResult<T>> check, T defaultValue)
        {
            if (disk == null)
            {
                return defaultValue;
            }

            if (disk.IsPartitioned)
            {
                foreach (PartitionInfo partition in disk.Partitions.Partitions)
                {
                    ExistsResult<T> result = CheckStream(partition.Open(), check);
                    if (result != null && result.Found)
                    {
                        return result.Value;
                    }
                }
                return defaultValue;
            }

            ExistsResult<T> whole = CheckStream(disk.Content, check);
            return whole != null && whole.Found ? whole.Value : defaultValue;
        }

        private static ExistsResult<T> CheckStream<T>(System.IO.Stream stream, Fn<DiscFileSystem, ExistsResult<T>> check)
        {
            foreach (FileSystemInfo info in FileSystemManager.DetectFileSystems(stream))
            {
                try
                {
                    using (DiscFileSystem fileSystem = info.Open(stream))
                    {
                        ExistsResult<T> result = check(fileSystem);
                        if (result != null && result.Found)
                        {
                            return result;
                        }
                    }
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is InvalidOperationException || ex is NotSupportedException)
                {
                }
            }
            return null;
        }
    }
}
