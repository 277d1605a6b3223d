// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    public class ImportImageTask
    {
        public string importTaskId { get; set; }

        public string imageId { get; set; }

        /// <summary>"active" while running, then "completed" or another final status.</summary>
        public string status { get; set; }

        public string statusMessage { get; set; }

        public string progress { get; set; }
    }
}
