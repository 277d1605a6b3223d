namespace TorbeRo.Backup.Engine.Status.Error
{
    public class AccountNotDefinedError
    {
    }
}
