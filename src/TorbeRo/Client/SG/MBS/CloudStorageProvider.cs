/*
 * No named values; StorageProvider stays zero unless a number is cast.
 */
namespace TorbeRo.Client.SG.MBS
{
    public enum CloudStorageProvider
    {
    }
}
