using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

/// <summary>
/// File-system helpers used by the engines for local folders and zip containers.
/// </summary>
public static class ArchiveStore
{
    public static bool DirectoryExists(string path)
    {
        return !string.IsNullOrEmpty(path) && Directory.Exists(path);
    }

    public static void CreateDirectory(string path)
    {
        CreateDirectory(path, false);
    }

    /// <summary>Creates the folder; when failIfExists is set an existing folder is an error.</summary>
    public static void CreateDirectory(string path, bool failIfExists)
    {
        if (failIfExists && Directory.Exists(path))
        {
            throw new IOException(path);
        }
        Directory.CreateDirectory(path);
    }

    public static void DeleteDirectory(string path, bool recursive)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, recursive);
        }
    }

    public static void Delete(string path, bool throwIfMissing)
    {
        if (File.Exists(path))
        {
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }
        else if (throwIfMissing)
        {
            throw new FileNotFoundException(path, path);
        }
    }

    /// <summary>Deletes a file or folder that another process may still hold open; errors are ignored when asked.</summary>
    public static void DeleteShared(string path, bool ignoreErrors)
    {
        try
        {
            DeleteDirectory(path, true);
            Delete(path, false);
        }
        catch (Exception)
        {
            if (!ignoreErrors)
            {
                throw;
            }
        }
    }

    public static string[] GetDirectories(string path)
    {
        return Directory.GetDirectories(path);
    }

    public static string[] GetFiles(string path)
    {
        return Directory.GetFiles(path);
    }

    public static string[] FindDirectories(string path, string pattern)
    {
        return Directory.GetDirectories(path, pattern);
    }

    public static void SetCreationTimeUtc(string path, DateTime timeUtc)
    {
        Directory.SetCreationTimeUtc(path, timeUtc);
    }

    /// <summary>Whether the file is a zip container.</summary>
    public static bool IsZipContainer(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        using (var stream = File.OpenRead(path))
        {
            var header = new byte[4];
            return stream.Read(header, 0, 4) == 4 && header[0] == 0x50 && header[1] == 0x4B && header[2] == 3 && header[3] == 4;
        }
    }

    /// <summary>Extracts a zip container next to it and returns the extracted files.</summary>
    public static IEnumerable<string> ExtractZipContainer(string path)
    {
        string target = path + ".d";
        DeleteDirectory(target, true);
        ZipFile.ExtractToDirectory(path, target);
        return Directory.GetFiles(target, "*", SearchOption.AllDirectories).ToList();
    }
}
