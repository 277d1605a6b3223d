namespace TorbeRo.Backup.Engine
{
    /// <summary>The licence of the backup product, as the type argument of <see cref="LicenseState{T}"/>.</summary>
    public class ProductLicense
    {
    }
}
