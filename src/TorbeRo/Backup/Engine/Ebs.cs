namespace TorbeRo.Backup.Engine
{
    public class Ebs
    {
    }
}
