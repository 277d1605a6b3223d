using System.IO;

/// <summary>
/// The boot-sector check and the <see cref="DiscUtils.Ntfs.NtfsFileSystem"/> member the engine
/// calls that the DiscUtils package does not expose.
/// </summary>
public static class NtfsFileSystemExtensions
{
    public static bool IsValidBPB(DiscUtils.Ntfs.BiosParameterBlock bpb, long volumeSize)
    {
        return bpb.OemId == "NTFS    "
            && bpb.BytesPerSector >= 256 && (bpb.BytesPerSector & (bpb.BytesPerSector - 1)) == 0
            && bpb.SectorsPerCluster > 0 && (bpb.SectorsPerCluster & (bpb.SectorsPerCluster - 1)) == 0
            && bpb.TotalSectors * bpb.BytesPerSector <= volumeSize;
    }

    public static void DumpMFTWithAttributes(this DiscUtils.Ntfs.NtfsFileSystem fileSystem, TextWriter writer, string linePrefix)
    {
        if (writer != null)
        {
            fileSystem.Dump(writer, linePrefix);
        }
    }
}
