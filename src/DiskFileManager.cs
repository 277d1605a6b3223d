using System;
using System.IO;
using System.Text;

/// <summary>
/// File operations on local paths used by the engines.
/// </summary>
public static class DiskFileManager
{
    public static bool C(string path)
    {
        return FileExists(path);
    }

    public static string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    public static bool Exists(string path)
    {
        return FileExists(path);
    }

    public static bool FileExists(string path)
    {
        return !string.IsNullOrEmpty(path) && File.Exists(path);
    }

    public static void Delete(string path)
    {
        DeleteFile(path);
    }

    public static void DeleteFile(string path)
    {
        if (FileExists(path))
        {
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }
    }

    public static void SafeDelete(string path)
    {
        SafeDeleteFile(path);
    }

    /// <summary>
    /// Deletes the file, ignoring any failure (used for temporary files).
    /// </summary>
    public static void SafeDeleteFile(string path)
    {
        try
        {
            DeleteFile(path);
        }
        catch (Exception ex)
        {
            Logger.Warn(string.Format("Cannot delete {0}: {1}", path, ex.Message));
        }
    }

    public static void Copy(string source, string destination, bool overwrite)
    {
        CopyFile(source, destination, overwrite);
    }

    public static void CopyFile(string source, string destination, bool overwrite)
    {
        CreatePath(destination);
        File.Copy(source, destination, overwrite);
    }

    /// <summary>
    /// Creates the folder that will contain the given file path.
    /// </summary>
    public static void CreatePath(string filePath)
    {
        string directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    public static StreamWriter CreateWriter(string path)
    {
        CreatePath(path);
        return new StreamWriter(path, false, new UTF8Encoding(false));
    }

    public static FileStream OpenWrite(string path, int bufferSize)
    {
        CreatePath(path);
        return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize);
    }

    public static byte[] ReadAllBytes(string path)
    {
        return File.ReadAllBytes(path);
    }

    public static void WriteWithoutBom(string path, string contents)
    {
        CreatePath(path);
        File.WriteAllText(path, contents ?? string.Empty, new UTF8Encoding(false));
    }

    public static void SetCreationTimeUtc(string path, DateTime time)
    {
        File.SetCreationTimeUtc(path, time);
    }

    public static void SetLastAccessTimeUtc(string path, DateTime time)
    {
        File.SetLastAccessTimeUtc(path, time);
    }

    public static void SetLastWriteTimeUtc(string path, DateTime time)
    {
        File.SetLastWriteTimeUtc(path, time);
    }
}
