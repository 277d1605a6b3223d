/*
 * Hashes the stream settings into a 32-byte SHA-256 fingerprint. The compression code, block size
 * and encryption state are written with a BinaryWriter into a memory buffer, and then that buffer
 * is hashed, so equal settings always give equal bytes.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A fingerprint of the stream format (compression, encryption, block size): deduplicated
    /// blocks can be reused only while it stays the same.
    /// </summary>
    public static class StreamChecksum
    {
        public static byte[] Calculate(CompressionAlgorithm compression, EncryptionSettings encryption, long blockSize,
            bool includePassword)
        {
            using (MemoryStream buffer = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(buffer, Encoding.UTF8))
            {
                writer.Write((int)compression);
                writer.Write(blockSize);
                // This flag is written even when encryption is off, so null and disabled settings
                // hash alike but differ from every enabled one.
                writer.Write(encryption != null && encryption.Enabled);
                if (encryption != null && encryption.Enabled)
                {
                    // A null algorithm is written as an empty string, so both give the same
                    // fingerprint.
                    writer.Write(encryption.Algorithm ?? string.Empty);
                    writer.Write(encryption.KeySize);
                    // When includePassword is false, settings that differ only in password give
                    // the same fingerprint.
                    if (includePassword)
                    {
                        writer.Write(encryption.Password ?? string.Empty);
                    }
                }

                // Flushing first ensures that every written byte is in the buffer before ToArray
                // copies it.
                writer.Flush();
                using (SHA256 sha = SHA256.Create())
                {
                    return sha.ComputeHash(buffer.ToArray());
                }
            }
        }
    }
}
