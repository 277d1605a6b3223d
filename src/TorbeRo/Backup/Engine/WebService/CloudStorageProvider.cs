/*
 * Storage kind named in a report: file system or S3-compatible.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public enum CloudStorageProvider
    {
        FileSystem,
        S3Compatible
    }
}
