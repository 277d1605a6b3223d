using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Base.Encryption
{
    /// <summary>
    /// The stored form of a version. A version stored compressed (GZip) and/or encrypted starts with
    /// a header: a marker, the flags and, when encrypted, the algorithm (the plan's, AES by default),
    /// key size, salt, IV and a password check; the key comes from the password by PBKDF2. A version
    /// stored with neither is a plain copy, unless it begins with the marker: then it gets the header
    /// with no flags, so that it reads back as it is (stored data moved as it is stays as it is).
    /// </summary>
    public static class StoredVersionStream
    {
        private const byte Compressed = 1;
        private const byte Encrypted = 2;
        private static readonly byte[] Marker = Encoding.ASCII.GetBytes("TRSV\0\u0001\r\n");

        /// <summary>Writes a local file to target in the stored form the settings ask for.</summary>
        public static void Write(string localPath, string target, IBackupFileSettings settings)
        {
            EncryptionSettings encryption = settings?.GetEncryptionSettings();
            bool encrypt = encryption != null && encryption.Enabled;
            bool compress = settings != null && settings.UseCompression;
            if (!encrypt && !compress && (AdvancedOptions.Instance.DoNotDecompressDecrypt || !BeginsWithMarker(localPath)))
            {
                File.Copy(localPath, target, true);
                return;
            }
            using (Stream output = File.Create(target))
            {
                output.Write(Marker, 0, Marker.Length);
                output.WriteByte((byte)((compress ? Compressed : 0) | (encrypt ? Encrypted : 0)));
                Stream data = encrypt ? new CryptoStream(output, Encryptor(output, encryption), CryptoStreamMode.Write) : output;
                using (Stream input = File.OpenRead(localPath))
                using (Stream stored = compress ? new GZipStream(data, CompressionMode.Compress) : data)
                {
                    input.CopyTo(stored);
                }
            }
            File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(localPath));
        }

        /// <summary>
        /// Opens a stored file for reading its data: a plain copy as it is, else decoded into a temp
        /// file deleted on close. An encrypted one needs the password it was stored with.
        /// </summary>
        public static Stream Read(string path, string password)
        {
            Stream stored = File.OpenRead(path);
            if (!BeginsWithMarker(stored))
            {
                stored.Position = 0;
                return stored;
            }
            using (stored)
            {
                int flags = stored.ReadByte();
                Stream data = (flags & Encrypted) != 0 ? new CryptoStream(stored, Decryptor(stored, password), CryptoStreamMode.Read) : stored;
                var temp = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                using (Stream decoded = (flags & Compressed) != 0 ? new GZipStream(data, CompressionMode.Decompress) : data)
                {
                    decoded.CopyTo(temp);
                }
                temp.Position = 0;
                return temp;
            }
        }

        private static bool BeginsWithMarker(string path)
        {
            using (Stream input = File.OpenRead(path))
            {
                return BeginsWithMarker(input);
            }
        }

        private static bool BeginsWithMarker(Stream stream)
        {
            var head = new byte[Marker.Length];
            return stream.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(Marker);
        }

        private static ICryptoTransform Encryptor(Stream output, EncryptionSettings encryption)
        {
            string name = string.IsNullOrEmpty(encryption.Algorithm) ? "AES" : encryption.Algorithm;
            SymmetricAlgorithm algorithm = SymmetricAlgorithm.Create(name);
            if (encryption.KeySize > 0)
            {
                algorithm.KeySize = encryption.KeySize;
            }
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            algorithm.GenerateIV();
            var writer = new BinaryWriter(output);
            writer.Write(name);
            writer.Write(algorithm.KeySize);
            writer.Write(salt);
            writer.Write(algorithm.IV);
            writer.Write(DeriveKey(algorithm, encryption.Password, salt));
            writer.Flush();
            return algorithm.CreateEncryptor();
        }

        /// <summary>Reads the encryption header; a missing or wrong password throws InvalidKeyException.</summary>
        private static ICryptoTransform Decryptor(Stream input, string password)
        {
            var reader = new BinaryReader(input);
            SymmetricAlgorithm algorithm = SymmetricAlgorithm.Create(reader.ReadString());
            algorithm.KeySize = reader.ReadInt32();
            byte[] salt = reader.ReadBytes(16);
            algorithm.IV = reader.ReadBytes(algorithm.BlockSize / 8);
            byte[] check = reader.ReadBytes(32);
            if (password == null || !check.SequenceEqual(DeriveKey(algorithm, password, salt)))
            {
                throw new InvalidKeyException(Resources.strInvalidDecryptionPassword);
            }
            return algorithm.CreateDecryptor();
        }

        /// <summary>Sets the algorithm's key from the password and salt (PBKDF2) and returns the password check stored beside it.</summary>
        private static byte[] DeriveKey(SymmetricAlgorithm algorithm, string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                algorithm.Key = pbkdf2.GetBytes(algorithm.KeySize / 8);
                return pbkdf2.GetBytes(32);
            }
        }
    }
}
