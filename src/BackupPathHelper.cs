using System;
using System.IO;
using System.Linq;

/// <summary>
/// Local path helpers used by the engines.
/// </summary>
public static class BackupPathHelper
{
    private static readonly char[] Separators = { '\\', '/' };

    public static string a(string folder, string name)
    {
        return Combine(folder, name);
    }

    public static string GetExtension(string path)
    {
        return Path.GetExtension(path) ?? string.Empty;
    }

    public static string Combine(params string[] parts)
    {
        return Path.Combine(parts.Where(p => p != null).ToArray());
    }

    public static string PathCombine(string folder, string name)
    {
        return Combine(folder, name);
    }

    /// <summary>
    /// Joins path parts. A last part that starts with a dot is an extension and is appended to
    /// the path before it; a first part that names an existing file stands for its folder.
    /// </summary>
    public static string Join(params string[] parts)
    {
        if (parts.Length == 0)
        {
            return string.Empty;
        }
        string first = parts[0];
        if (parts.Length > 1 && File.Exists(first))
        {
            first = Path.GetDirectoryName(first);
        }
        string last = parts[parts.Length - 1];
        if (parts.Length > 1 && last != null && last.StartsWith(".", StringComparison.Ordinal))
        {
            string head = Combine(new[] { first }.Concat(parts.Skip(1).Take(parts.Length - 2)).ToArray());
            return head + last;
        }
        return Combine(new[] { first }.Concat(parts.Skip(1)).ToArray());
    }

    public static string GetFileName(string path)
    {
        return Path.GetFileName(path);
    }

    public static string GetFileNameWithExtension(string path)
    {
        return Path.GetFileName(path);
    }

    public static string GetBaseName(string path)
    {
        return Path.GetFileName(path);
    }

    public static string GetName(string path)
    {
        return Path.GetFileName(path.TrimEnd(Separators));
    }

    public static string GetRelativeName(string path)
    {
        return Path.GetFileName(path);
    }

    public static string GetRelativeDecryptedPath(string folder, string name)
    {
        return Combine(folder, Unslash(name));
    }

    public static string GetDirectory(string path)
    {
        return Path.GetDirectoryName(path);
    }

    public static string GetDirectoryName(string path)
    {
        return Path.GetDirectoryName(path);
    }

    public static string Unslash(string path)
    {
        return path == null ? null : path.Trim(Separators);
    }

    public static string GetTempFileName()
    {
        return Path.GetTempFileName();
    }

    public static string GetTempPath()
    {
        return Path.GetTempFileName();
    }

    public static string OpenOrCreateBackupFileName()
    {
        return Path.GetTempFileName();
    }

    public static string GetZipToRestoreName(string folder)
    {
        return GetName(folder) + ".zip";
    }
}
