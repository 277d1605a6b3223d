public interface RetentionPolicy
{
}

public class SettingsBase
{
}

public class BackupItem
{
}

public class DatabaseConnection
{
}

public class CacheValue
{
}

public enum PlanTypes
{
}

public abstract class CacheBase
{
    protected abstract void WriteEntries(System.Collections.Generic.Dictionary<byte[], CacheValue> records);

    protected abstract CacheValue ReadEntry(byte[] hash);

    protected abstract string EncodeKey(byte[] hash);
}
public class OperationReport
{
}

public class DatabaseCommand
{
}


public class EsxiDatacenter
{
}

public class VMConfigESXi
{
}

public class BackupFileWriter
{
}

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

public interface IJob
{
}

public class VirtualMachine
{
}
