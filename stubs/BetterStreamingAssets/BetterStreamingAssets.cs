// Stand-in for the BetterStreamingAssets package: read-only access to the streaming assets folder on disk; written from the callers in src/.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class BetterStreamingAssets
{
    static string root;

    static string Root
    {
        get { return root ?? Application.streamingAssetsPath; }
    }

    public static void Initialize()
    {
        root = Application.streamingAssetsPath;
    }

    static string Full(string path)
    {
        return Path.Combine(Root, (path ?? string.Empty).TrimStart('/', '\\'));
    }

    public static bool FileExists(string path)
    {
        return File.Exists(Full(path));
    }

    public static bool DirectoryExists(string path)
    {
        return Directory.Exists(Full(path));
    }

    public static byte[] ReadAllBytes(string path)
    {
        return File.ReadAllBytes(Full(path));
    }

    public static string ReadAllText(string path)
    {
        return File.ReadAllText(Full(path));
    }

    // Paths come back relative to the streaming assets root, with '/' separators.
    public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
        string dir = Full(path);
        if (!Directory.Exists(dir))
            return new string[0];
        return Directory.GetFiles(dir, searchPattern ?? "*", searchOption)
            .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/')).ToArray();
    }
}
