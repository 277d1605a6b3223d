namespace TorbeRo.Backup.Engine
{
    public class AccountNotDefinedException
    {
    }
}
