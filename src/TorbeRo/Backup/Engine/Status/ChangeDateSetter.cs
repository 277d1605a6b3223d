using System;
using System.IO;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Reads the attributes and sets the times of one local file.
    /// </summary>
    public abstract class ChangeDateSetter
    {
        protected ChangeDateSetter(string path)
        {
            FilePath = path;
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// The file attributes, or -1 cast to FileAttributes when the path cannot be read.
        /// </summary>
        public FileAttributes GetAttributes()
        {
            try
            {
                if (!File.Exists(FilePath) && !Directory.Exists(FilePath))
                {
                    return (FileAttributes)(-1);
                }
                return File.GetAttributes(FilePath);
            }
            catch (IOException)
            {
                return (FileAttributes)(-1);
            }
            catch (UnauthorizedAccessException)
            {
                return (FileAttributes)(-1);
            }
        }

        public void SetCreationTimeUtc(DateTime time)
        {
            File.SetCreationTimeUtc(FilePath, time);
        }

        /// <summary>
        /// Sets creation, last write and last access time.
        /// </summary>
        public void SetFileUtcTimes(DateTime time)
        {
            File.SetCreationTimeUtc(FilePath, time);
            File.SetLastWriteTimeUtc(FilePath, time);
            File.SetLastAccessTimeUtc(FilePath, time);
        }

        public void SetChangeDate(DateTime time)
        {
            SetFileUtcTimes(time);
        }
    }
}
