namespace TorbeRo.Backup.Engine.Utils.Report
{
    public static class BootVerifier
    {
    }
}
