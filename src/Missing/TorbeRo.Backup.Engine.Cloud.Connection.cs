namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class BaseConnection
    {
    }

    public class OracleDatabaseConnection
    {
    }

    public class SqlServerConnection
    {
    }

    public class S3Connection
    {
    }

    public class SGConnection
    {
    }
    public class FileSystemConnection
    {
    }
    public class GlacierConnection
    {
    }
    public class DedupConnection
    {
    }
    public class S3CommonConnection
    {
    }
    public class BackblazeConnection
    {
    }
    public class DedupConnectionAdapter
    {
    }
}
