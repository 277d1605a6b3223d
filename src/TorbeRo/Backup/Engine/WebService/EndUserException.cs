namespace TorbeRo.Backup.Engine.WebService
{
    public class EndUserException : System.Exception
    {
    }
}
