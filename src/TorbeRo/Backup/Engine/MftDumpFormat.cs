namespace TorbeRo.Backup.Engine
{
    public static class MftDumpFormat
    {
        /// <summary>
        /// The text put before each line of an MFT dump; also the password of the EC2 metafile
        /// download, which is stored unencrypted.
        /// </summary>
        public const string MFTHeader = "";
    }
}
