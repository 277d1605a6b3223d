namespace TorbeRo.Backup.Engine.Status
{
    public class FileInProgressStatus
    {
        public string DisplayName { get; set; }

        public string FiniName { get; set; }

        public long Size { get; set; }
    }
}
