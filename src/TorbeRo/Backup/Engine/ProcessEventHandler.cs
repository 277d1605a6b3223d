/*
 * Signature of handlers that receive upload messages as ProcessEventArgs.
 */
namespace TorbeRo.Backup.Engine
{
    public delegate void ProcessEventHandler(object sender, ProcessEventArgs e);
}
