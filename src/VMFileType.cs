/// <summary>
/// Kind of a stored virtual machine file. The numeric values are stored with backups; the ESXi
/// backup records its configuration file as (VMFileType)2.
/// </summary>
public enum VMFileType
{
    File = 0,
    Sqlite = 1,
    Config = 2,
    VirtualDisk = 3,
    DifferencingDisk = 4,
    VHD = 5,
    VHDX = 6,
    Other = 7
}
