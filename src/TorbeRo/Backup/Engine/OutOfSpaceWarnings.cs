namespace TorbeRo.Backup.Engine
{
    public class OutOfSpaceWarnings
    {
        /// <summary>
        /// Free space, in percent of the drive, at or below which a warning is given.
        /// </summary>
        public int Threshold { get; set; }
    }
}
