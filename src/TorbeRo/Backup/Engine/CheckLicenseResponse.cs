namespace TorbeRo.Backup.Engine
{
    public class CheckLicenseResponse
    {
    }
}
