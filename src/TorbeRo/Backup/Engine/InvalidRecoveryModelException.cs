namespace TorbeRo.Backup.Engine
{
    public class InvalidRecoveryModelException
    {
    }
}
