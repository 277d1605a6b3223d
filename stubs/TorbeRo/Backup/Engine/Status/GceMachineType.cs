// Stand-in for the Google Compute Engine API data: one machine type of a zone.
namespace TorbeRo.Backup.Engine.Status
{
    public class GceMachineType
    {
        public string id { get; set; }

        public int maximumPersistentDisks { get; set; }
    }
}
