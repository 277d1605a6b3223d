namespace TorbeRo.Backup.Engine
{
    public class ProductLicense
    {
    }
}
