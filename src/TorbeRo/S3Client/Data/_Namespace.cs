namespace TorbeRo.S3Client.Data
{
}
