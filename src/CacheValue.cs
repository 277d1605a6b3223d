using System.IO;

/// <summary>
/// Where a deduplicated block is stored: container, offset and length.
/// </summary>
public class CacheValue
{
    public string Container { get; set; }

    public long Offset { get; set; }

    public int Length { get; set; }

    public void WriteTo(BinaryWriter writer)
    {
        writer.Write(Container ?? string.Empty);
        writer.Write(Offset);
        writer.Write(Length);
        writer.Flush();
    }

    public static CacheValue Read(BinaryReader reader)
    {
        return new CacheValue
        {
            Container = reader.ReadString(),
            Offset = reader.ReadInt64(),
            Length = reader.ReadInt32()
        };
    }
}
