using System.IO;
using System.Text;

namespace DiscUtils.Ntfs
{
    /// <summary>
    /// The NTFS boot-sector fields the MFT dump reads, taken from their fixed offsets in the first
    /// sector of an NTFS volume.
    /// </summary>
    public class BiosParameterBlock
    {
        public string OemId { get; private set; }

        public int BytesPerSector { get; private set; }

        public int SectorsPerCluster { get; private set; }

        public long TotalSectors { get; private set; }

        public long MftCluster { get; private set; }

        public long MftMirrorCluster { get; private set; }

        public int MftRecordSize { get; private set; }

        public int BytesPerCluster
        {
            get { return BytesPerSector * SectorsPerCluster; }
        }

        public static BiosParameterBlock FromBytes(byte[] bytes, int offset)
        {
            var bpb = new BiosParameterBlock();
            bpb.OemId = Encoding.ASCII.GetString(bytes, offset + 3, 8);
            bpb.BytesPerSector = bytes[offset + 11] | (bytes[offset + 12] << 8);
            bpb.SectorsPerCluster = bytes[offset + 13];
            bpb.TotalSectors = ReadInt64(bytes, offset + 40);
            bpb.MftCluster = ReadInt64(bytes, offset + 48);
            bpb.MftMirrorCluster = ReadInt64(bytes, offset + 56);
            // A positive value counts clusters per record; a negative one is a power of two in bytes.
            sbyte recordSize = unchecked((sbyte)bytes[offset + 64]);
            bpb.MftRecordSize = recordSize > 0 ? recordSize * bpb.BytesPerCluster : 1 << -recordSize;
            return bpb;
        }

        private static long ReadInt64(byte[] bytes, int offset)
        {
            long value = 0;
            for (int i = 7; i >= 0; i--)
            {
                value = (value << 8) | bytes[offset + i];
            }
            return value;
        }
    }
}
