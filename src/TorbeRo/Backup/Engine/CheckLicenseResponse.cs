namespace TorbeRo.Backup.Engine
{
    /// <summary>The answer of a managed-mode licence check.</summary>
    public class CheckLicenseResponse
    {
        public bool NeedToUpdate { get; set; }

        public string BuildUrl { get; set; }
    }
}
