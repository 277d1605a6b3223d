namespace TorbeRo.Backup.Engine
{
    public class abh
    {
    }
}
