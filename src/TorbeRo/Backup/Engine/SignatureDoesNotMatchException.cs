namespace TorbeRo.Backup.Engine
{
    public class SignatureDoesNotMatchException
    {
    }
}
