namespace TorbeRo.Backup.Engine.Status.Error
{
    public static class ErrorMessageFactory
    {
    }
}
