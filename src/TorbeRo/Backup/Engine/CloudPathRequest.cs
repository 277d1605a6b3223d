namespace TorbeRo.Backup.Engine
{
    public class CloudPathRequest
    {
    }
}
