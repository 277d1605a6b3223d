namespace TorbeRo.Backup.Engine
{
    /// <summary>How S3 requests address the bucket.</summary>
    public enum RequestStyle
    {
        Path
    }
}
