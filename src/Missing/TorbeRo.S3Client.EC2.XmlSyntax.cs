namespace TorbeRo.S3Client.EC2.XmlSyntax
{

    public class BlockDeviceMapping
    {
    }

    public class Reservation
    {
    }

    public class Instance
    {
    }

    public class Snapshot
    {
    }

    public class Tag
    {
    }

    public class ImageBlockDeviceMapping
    {
    }

    public class ImageEbs
    {
    }
}
