using System.IO;

namespace TorbeRo.Base
{
    public static class Utils
    {
        /// <summary>
        /// Reads until <paramref name="count"/> bytes are in the buffer; a stream that ends first
        /// throws, so a short read never passes for a whole one.
        /// </summary>
        public static void ReadWholeArray(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, total, count - total);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                total += read;
            }
        }
    }
}
