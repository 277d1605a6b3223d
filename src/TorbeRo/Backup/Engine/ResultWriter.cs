namespace TorbeRo.Backup.Engine
{
    public class ResultWriter
    {
    }
}
