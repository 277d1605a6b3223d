namespace TorbeRo.Backup.Engine
{
    public enum UploadOptions
    {
        BlockLevel,
        Differential,
        DifferentialSignature,
        File,
        None,
        SingleDifferentialSignature,
        Virtual
    }
}
