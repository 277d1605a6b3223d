/*
 * Enum with two values: TopLevel (0, the default) and Recursive (1).
 */
namespace TorbeRo.Backup.Engine
{
    public enum SearchType
    {
        TopLevel,
        Recursive
    }
}
