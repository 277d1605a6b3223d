using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One stored version (restore point) of a machine: its time, its files and the backup
    /// description saved with it as JSON.
    /// </summary>
    public class BrowserItem
    {
        private readonly List<VMFile> files = new List<VMFile>();

        public string Name { get; set; }

        public DateTime Version { get; set; }

        public string JsonData { get; set; }

        /// <summary>The backup description when it was read as an object (a Hyper-V one is stored as XML).</summary>
        public object Data { get; set; }

        public List<VMFile> Files
        {
            get { return files; }
        }

        public string GetName()
        {
            return Name;
        }

        public IEnumerable<VMFile> GetFiles()
        {
            return files;
        }

        public BrowserItem GetRestorePoint()
        {
            return this;
        }

        /// <summary>The backup description deserialized as T; default(T) when none was stored.</summary>
        public T LoadJsonData<T>()
        {
            if (Data is T)
            {
                return (T)Data;
            }
            if (string.IsNullOrEmpty(JsonData))
            {
                return default(T);
            }

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonData)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
