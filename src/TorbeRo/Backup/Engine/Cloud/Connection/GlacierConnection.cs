namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class GlacierConnection
    {
    }
}
