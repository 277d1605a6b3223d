namespace TorbeRo.S3Client.EC2
{
}
