namespace TorbeRo.Backup.Engine
{
    public class Actions
    {
        public BackupActionPre Pre { get; set; }

        public BackupAction Post { get; set; }
    }
}
