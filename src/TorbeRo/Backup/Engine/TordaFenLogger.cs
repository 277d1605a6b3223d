namespace TorbeRo.Backup.Engine
{
    public class TordaFenLogger
    {
    }
}
