namespace TorbeRo.Backup.Engine
{
    /// <summary>An Exchange mailbox database selected in a plan.</summary>
    public class Database
    {
        public string Name { get; set; }

        /// <summary>Empty for a database outside any storage group (Exchange 2010 and later).</summary>
        public string StorageGroupName { get; set; }

        /// <summary>Path of the .edb file.</summary>
        public string DataFilePath { get; set; }

        public string LogFolderPath { get; set; }
    }
}
