// Stand-in for the Azure compute API: skeleton only in this phase (members still to be written).
namespace TorbeRo.Backup.Engine.Status
{
    public class RestoreToAzureArgs : System.EventArgs
    {
    }
}
