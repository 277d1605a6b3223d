/*
 * Two cloud kinds, whose order fixes their numeric values, 0 and 1.
 */
namespace TorbeRo.Backup.Engine
{
    public enum CloudType
    {
        FreedomStore,
        BackBlaze
    }
}
