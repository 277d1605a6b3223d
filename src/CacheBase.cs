public abstract class CacheBase
{
    protected abstract void WriteEntries(System.Collections.Generic.Dictionary<byte[], CacheValue> records);

    protected abstract CacheValue ReadEntry(byte[] hash);

    protected abstract string EncodeKey(byte[] hash);
}
