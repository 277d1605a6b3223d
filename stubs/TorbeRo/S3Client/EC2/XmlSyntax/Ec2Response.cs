// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    /// <summary>The common part of EC2 responses: the id of the request that produced it.</summary>
    public class Ec2Response
    {
        public string requestId { get; set; }

        public string GetRequestId()
        {
            return requestId;
        }
    }
}
