/*
 * A single shared instance that holds one flag for opening local files; the private constructor
 * makes Instance the only object there is.
 */
namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Process-wide options for opening local files.
    /// </summary>
    public sealed class PhysicalFileOptions
    {
        private static readonly PhysicalFileOptions instance = new PhysicalFileOptions();

        private PhysicalFileOptions()
        {
        }

        public static PhysicalFileOptions Instance
        {
            get { return instance; }
        }

        public bool UseBackupSemantics { get; set; }
    }
}
