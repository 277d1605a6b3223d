public enum VMFileType
{
    DifferencingDisk,
    File,
    Other,
    Sqlite,
    VHD,
    VHDX,
    VirtualDisk
}
