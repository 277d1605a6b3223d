/*
 * Seven upload modes, numbered 0 to 6 in the order declared; None, the default, is 0.
 */
namespace TorbeRo.Backup.Engine
{
    public enum UploadOptions
    {
        None,
        File,
        Differential,
        BlockLevel,
        Virtual,
        DifferentialSignature,
        SingleDifferentialSignature
    }
}
