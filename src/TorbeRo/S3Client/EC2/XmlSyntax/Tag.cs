namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    public class Tag
    {
    }
}
