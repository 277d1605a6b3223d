/*
 * Per-volume backup options holding file exclude rules, which start as an empty array.
 */
namespace TorbeRo.Backup.Engine
{
    public class VolumeInfoBackupOptions
    {
        public VolumeInfoBackupOptions()
        {
            ExcludeRules = new FileExcludeRule[0];
        }

        public FileExcludeRule[] ExcludeRules { get; set; }
    }
}
