namespace TorbeRo.Backup.Engine
{
    public class PC
    {
    }
}
