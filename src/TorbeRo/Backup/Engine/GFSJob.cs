using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>One GFS job of a plan: its name and the connection its archives go to.</summary>
    public class GFSJob
    {
        public GFSJob(string name, BaseConnection connection)
        {
            Name = name;
            Connection = connection;
        }

        public string Name { get; private set; }

        public BaseConnection Connection { get; private set; }

        public BaseConnection GetActualConnection()
        {
            return Connection;
        }
    }
}
