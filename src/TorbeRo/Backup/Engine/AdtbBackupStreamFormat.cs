namespace TorbeRo.Backup.Engine
{
    /// <summary>The format of an archive backup stream (blocks plus a table of contents).</summary>
    public class AdtbBackupStreamFormat
    {
        public const int Version = 3;

        public int GetVersion()
        {
            return Version;
        }
    }
}
