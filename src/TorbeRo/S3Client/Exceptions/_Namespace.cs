namespace TorbeRo.S3Client.Exceptions
{
}
