using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>One GFS job of a plan: its name and the id of the connection its archives go to.</summary>
    public class GFSJob
    {
        public string Name { get; set; }

        public string ConnectionID { get; set; }

        public BaseConnection GetActualConnection()
        {
            return EngineSettings.Instance.GetAccountByID(ConnectionID);
        }
    }
}
