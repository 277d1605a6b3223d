namespace TorbeRo.Backup.Engine
{
    public class BackupActionPre : BackupAction
    {
        public bool TerminateOnFailure { get; set; }
    }
}
