/*
 * Enumerates the two import/export device kinds; Snowball is 0 and SnowballEdge is 1.
 */
namespace TorbeRo.Backup.Engine
{
    public enum ImportExportType
    {
        Snowball,
        SnowballEdge
    }
}
