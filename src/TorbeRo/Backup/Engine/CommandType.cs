/*
 * The storage commands CommandArgs carries: a copy or a local delete.
 */
namespace TorbeRo.Backup.Engine
{
    public enum CommandType
    {
        Copy,
        LocalDelete
    }
}
