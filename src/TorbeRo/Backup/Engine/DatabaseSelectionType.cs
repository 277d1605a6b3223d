/*
 * Which databases a plan covers: all, system only, user only, or a chosen list.
 */
namespace TorbeRo.Backup.Engine
{
    public enum DatabaseSelectionType
    {
        AllDatabases,
        AllSystemDatabases,
        AllUserDatabases,
        SelectedDatabases
    }
}
