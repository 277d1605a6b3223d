namespace TorbeRo.Backup.Engine
{
    public class BcZ
    {
    }
}
