namespace TorbeRo.S3Client
{
}
