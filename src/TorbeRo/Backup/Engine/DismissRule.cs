namespace TorbeRo.Backup.Engine
{
    public class DismissRule
    {
    }
}
