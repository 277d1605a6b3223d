namespace TorbeRo.Backup.Engine.Utils
{
    /// <summary>
    /// Something a backup locks while it runs (e.g. a database); its key names it.
    /// </summary>
    public class BackupTargetInfo
    {
        public string TargetKey { get; set; }

        public virtual string GetKey()
        {
            return TargetKey;
        }
    }
}
