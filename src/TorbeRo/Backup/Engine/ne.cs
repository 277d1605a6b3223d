namespace TorbeRo.Backup.Engine
{
    public class ne
    {
    }
}
