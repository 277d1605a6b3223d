namespace TorbeRo.Backup.Engine
{
    public class MBSPurger
    {
    }
}
