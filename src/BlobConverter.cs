using System;

public static class BlobConverter
{
    /// <summary>
    /// A BLOB column value as bytes; NULL reads as an empty array.
    /// </summary>
    public static byte[] ToByteArray(object value)
    {
        if (value == null || value is DBNull)
        {
            return new byte[0];
        }
        byte[] bytes = value as byte[];
        if (bytes != null)
        {
            return bytes;
        }
        throw new InvalidCastException(string.Format("A {0} value is not a blob.", value.GetType().Name));
    }
}
