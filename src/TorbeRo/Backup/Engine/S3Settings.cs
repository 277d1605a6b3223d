namespace TorbeRo.Backup.Engine
{
    /// <summary>Request options of an S3-compatible connection.</summary>
    public class S3Settings
    {
        public bool IsSnowball { get; set; }

        /// <summary>A RequestStyle value (object until RequestStyle, now a static class, becomes an enum).</summary>
        public object RequestStyle { get; set; }

        public bool EncodeMultipartUploadIDs { get; set; }

        public int SignatureVersion { get; set; }
    }
}
