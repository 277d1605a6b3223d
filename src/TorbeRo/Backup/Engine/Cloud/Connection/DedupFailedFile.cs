namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    /// <summary>A file the dedup store reports as failed: report id, error, path, name and history file id.</summary>
    public class DedupFailedFile
    {
        public long Id { get; set; }
        public string Message { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public long FileId { get; set; }

        public long A()
        {
            return Id;
        }

        public string C()
        {
            return Message;
        }

        public string a()
        {
            return Path;
        }

        public string b()
        {
            return Name;
        }

        public long B()
        {
            return FileId;
        }
    }
}
