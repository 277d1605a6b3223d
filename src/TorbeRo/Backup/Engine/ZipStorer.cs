/*
 * Queues files with AddFile; Save then reads each whole file into memory, deflates it, and writes
 * a local header plus data to the output. Meanwhile it builds the central directory in a memory
 * stream, which is appended with the end record after all entries. Sizes, offsets and counts are
 * written as 32-bit and 16-bit fields, and each entry's time comes from the file's last write
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Collects files and writes them as one deflate-compressed zip archive.
    /// </summary>
    public class ZipStorer
    {
        /// <summary>
        /// Pairs of source path and archive name, kept in AddFile order, which is also the order of
        /// entries in the archive.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public void AddFile(string path, string nameInArchive)
        {
            // Zip names use forward slashes, so backslashes become '/'.
            entries.Add(new KeyValuePair<string, string>(path, nameInArchive.Replace('\\', '/')));
        }

        public void Save(string outputPath)
        {
            using (var output = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
            using (var central = new MemoryStream())
            {
                var writer = new BinaryWriter(output);
                var centralWriter = new BinaryWriter(central);
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    byte[] data = File.ReadAllBytes(entry.Key);
                    byte[] compressed = Deflate(data);
                    byte[] name = Encoding.UTF8.GetBytes(entry.Value);
                    uint crc = Crc32(data);
                    uint dosTime = ToDosTime(File.GetLastWriteTime(entry.Key));
                    // The local header's position is taken before writing it, because the central
                    // directory entry must point back to it.
                    uint offset = (uint)output.Position;

                    writer.Write(0x04034b50u);
                    writer.Write((ushort)20);
                    // Flag 0x0800 marks the name as UTF-8, matching the Encoding.UTF8 bytes;
                    // method 8 is deflate.
                    writer.Write((ushort)0x0800);
                    writer.Write((ushort)8);
                    writer.Write(dosTime);
                    writer.Write(crc);
                    writer.Write((uint)compressed.Length);
                    writer.Write((uint)data.Length);
                    writer.Write((ushort)name.Length);
                    writer.Write((ushort)0);
                    writer.Write(name);
                    writer.Write(compressed);

                    centralWriter.Write(0x02014b50u);
                    centralWriter.Write((ushort)20);
                    centralWriter.Write((ushort)20);
                    centralWriter.Write((ushort)0x0800);
                    centralWriter.Write((ushort)8);
                    centralWriter.Write(dosTime);
                    centralWriter.Write(crc);
                    centralWriter.Write((uint)compressed.Length);
                    centralWriter.Write((uint)data.Length);
                    centralWriter.Write((ushort)name.Length);
                    // Extra field, comment, disk number and both attribute fields are written as
                    // zero.
                    centralWriter.Write((ushort)0);
                    centralWriter.Write((ushort)0);
                    centralWriter.Write((ushort)0);
                    centralWriter.Write((ushort)0);
                    centralWriter.Write(0u);
                    centralWriter.Write(offset);
                    centralWriter.Write(name);
                }
                centralWriter.Flush();
                // The central directory starts where the last entry's data ended; its offset and
                // length go into the end record.
                uint centralOffset = (uint)output.Position;
                writer.Write(central.ToArray());
                writer.Write(0x06054b50u);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                // The entry count appears twice, once for this disk and once in total, which are
                // equal for a single-disk archive.
                writer.Write((ushort)entries.Count);
                writer.Write((ushort)entries.Count);
                writer.Write((uint)central.Length);
                writer.Write(centralOffset);
                writer.Write((ushort)0);
                writer.Flush();
            }
        }

        private static byte[] Deflate(byte[] data)
        {
            using (var buffer = new MemoryStream())
            {
                // leaveOpen lets the buffer be read after the DeflateStream is disposed, and that
                // disposal flushes the final compressed block.
                using (var deflate = new DeflateStream(buffer, CompressionMode.Compress, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                return buffer.ToArray();
            }
        }

        private static uint Crc32(byte[] data)
        {
            // Standard CRC-32 with the reflected polynomial, starting from all ones and inverted
            // at the end.
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return ~crc;
        }

        private static uint ToDosTime(DateTime time)
        {
            // DOS time cannot go below 1980, so earlier times are clamped to the first day of
            // 1980.
            if (time.Year < 1980)
            {
                time = new DateTime(1980, 1, 1);
            }
            // Packs years since 1980, month and day into the high half, and hour, minute and
            // seconds/2 into the low half; for example, 2:30:15 gives (2<<11)|(30<<5)|7 = 5063.
            return (uint)((time.Year - 1980) << 25 | time.Month << 21 | time.Day << 16 | time.Hour << 11 | time.Minute << 5 | time.Second / 2);
        }
    }
}
