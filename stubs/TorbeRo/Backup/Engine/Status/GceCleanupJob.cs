// Stand-in for the Google Compute Engine API: skeleton only in this phase (members still to be written).
namespace TorbeRo.Backup.Engine.Status
{
    public class GceCleanupJob
    {
    }
}
