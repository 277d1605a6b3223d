namespace TorbeRo.Backup.Engine
{
    /// <summary>What the licence says of its owner; Instance is the licence of this installation.</summary>
    public class LicenseData
    {
        private static readonly LicenseData instance = new LicenseData();

        public static LicenseData Instance
        {
            get { return instance; }
        }

        public string UserEmail { get; set; }
    }
}
