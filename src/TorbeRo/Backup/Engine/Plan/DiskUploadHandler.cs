namespace TorbeRo.Backup.Engine.Plan
{
    public static class DiskUploadHandler
    {
        /// <summary>
        /// Receives progress messages of a disk upload.
        /// </summary>
        public delegate void ProgressHandler(string message);
    }
}
