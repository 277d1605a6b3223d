namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    /// <summary>A file the dedup store reports as failed: id, path, size and error.</summary>
    public class DedupFailedFile
    {
        public long Id { get; set; }
        public string Path { get; set; }
        public string Message { get; set; }
        public long Size { get; set; }
        public string Name { get; set; }

        public long A()
        {
            return Id;
        }

        public string a()
        {
            return Path;
        }

        public string b()
        {
            return Message;
        }

        public long B()
        {
            return Size;
        }

        public string C()
        {
            return Name;
        }
    }
}
