namespace TorbeRo.Backup.Engine
{
    public class uj
    {
    }
}
