/*
 * Stores cache entries in a SQLite file, keyed by byte-array hashes, with each value serialized to
 * a blob. GetDatabase opens one connection lazily and shares it across calls until CloseConnection
 * or Dispose releases it. CreateDatabase must run before any read or write, because it builds the
 * file and the schema. WriteEntries inserts all records inside one transaction, and ReadEntry
 * turns the matching blob back into a CacheValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.IO;

class StoreException : Exception
{
    public StoreException(string desc)
        : base(desc)
    {
    }
}

public class SqliteCache : CacheBase, IDisposable
{
    private string _path;
    private DatabaseConnection _db = null;

    public SqliteCache(string path)
    {
        _path = path;
    }

    public string GetPath()
    {
        return _path;
    }

    /// <summary>
    /// Opens the connection on first use and returns that same instance until CloseConnection
    /// resets the field.
    /// </summary>
    private DatabaseConnection GetDatabase()
    {
        if (_db == null)
        {
            _db = new DatabaseConnection(GetPath(), false);
        }
        return _db;
    }

    /// <summary>
    /// Throws when the path is null or empty. Otherwise it creates the folders, then an empty file,
    /// then runs the schema statement and commits it in a transaction.
    /// </summary>
    public void CreateDatabase()
    {
        if (String.IsNullOrEmpty(GetPath()))
        {
            throw new Exception(LocalizedStrings.Messages.NullFileError());
        }

        DiskFileManager.CreatePath(GetPath());

        FileInfo info = new FileInfo(GetPath());
        if (!info.Directory.Exists)
            info.Directory.Create();
        // FileInfo.Create overwrites any existing file. Disposing the stream at once releases the
        // handle before SQLite opens the file.
        using (info.Create()) { }

        DatabaseConnection db = GetDatabase();
        using (SQLiteTransaction trans = db.BeginTransaction())
        {
            using (DatabaseCommand cmd = db.Command(LocalizedStrings.Messages.InitCreate()))
            {
                cmd.ExecuteNonQuery();
            }
            trans.Commit();
        }
    }

    /// <summary>
    /// Returns false for a missing file or a zero-length one.
    /// </summary>
    public bool HasData()
    {
        FileInfo info = new FileInfo(GetPath());
        return info.Exists && info.Length > 0;
    }

    protected override void WriteEntries(Dictionary<byte[], CacheValue> records)
    {
        // use a transaction because doing this in a loop can be very slow
        DatabaseConnection db = GetDatabase();
        using (SQLiteTransaction trans = db.BeginTransaction())
        {
            foreach (KeyValuePair<byte[], CacheValue> item in records)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Each record is serialized into its own stream, so the blob passed to the
                    // insert holds exactly that one value.
                    BinaryWriter recordWriter = new BinaryWriter(stream);
                    item.Value.WriteTo(recordWriter);
                    using (DatabaseCommand cmd = db.Command(LocalizedStrings.Messages.Insert(), item.Key, stream.ToArray()))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            trans.Commit();
        }
    }

    protected override CacheValue ReadEntry(byte[] hash)
    {
        DatabaseConnection db = GetDatabase();
        using (DatabaseCommand cmd = db.Command(LocalizedStrings.Messages.SelectOne(), hash))
        using (SQLiteDataReader reader = cmd.Read())
        {
            // Only the first row is read. When no row matches the hash, ReadEntry returns null.
            if (reader.Read())
            {
                byte[] value = BlobConverter.ToByteArray(reader[0]);
                using (MemoryStream stream = new MemoryStream(value))
                {
                    BinaryReader recordReader = new BinaryReader(stream);
                    return CacheValue.Read(recordReader);
                }
            }
        }
        return null;
    }

    protected override string EncodeKey(byte[] hash)
    {
        return ByteEncoder.BytesToHex(hash, false);
    }

    public void CloseConnection()
    {
        if (_db != null)
        {
            // _db is reset to null, so a later call to GetDatabase opens a new connection.
            _db.Close();
            _db = null;
        }
    }

    public void Dispose()
    {
        CloseConnection();
    }
}
