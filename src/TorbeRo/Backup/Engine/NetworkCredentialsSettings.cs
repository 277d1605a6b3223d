namespace TorbeRo.Backup.Engine
{
    public class NetworkCredentialsSettings
    {
    }
}
