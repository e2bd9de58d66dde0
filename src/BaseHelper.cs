using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class BaseHelper
{
    /// <summary>
    /// Bytes of StreamingAssets/relPath, or null when it is missing (logged if logMissing).
    /// </summary>
    public static byte[] ReadStreamingAssetByte(string relPath, bool logMissing)
    {
        string path = Path.Combine(Application.streamingAssetsPath, relPath);
        if (!File.Exists(path))
        {
            if (logMissing)
            {
                Debug.LogWarning("StreamingAsset not found: " + relPath);
            }
            return null;
        }
        return File.ReadAllBytes(path);
    }

    /// <summary>
    /// Decodes UTF-8 text, dropping a leading byte order mark.
    /// </summary>
    public static string TrimBom2Utf8(this byte[] data)
    {
        if (data == null)
        {
            return null;
        }
        int bom = (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) ? 3 : 0;
        return Encoding.UTF8.GetString(data, bom, data.Length - bom);
    }

    /// <summary>
    /// Deletes the file if it exists, read-only or not; never throws.
    /// </summary>
    public static void ForceDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("ForceDeleteFile " + path + ": " + e.Message);
        }
    }

    /// <summary>
    /// Makes sure the directory exists; false when it cannot be made.
    /// </summary>
    public static bool MakDirValid(string dir)
    {
        try
        {
            Directory.CreateDirectory(dir);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("MakDirValid " + dir + ": " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Deletes every file under dir and its subdirectories; the directories stay.
    /// </summary>
    public static void DeleteFileByDirectory(string dir)
    {
        if (Directory.Exists(dir))
        {
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                ForceDeleteFile(file);
            }
        }
    }

    public static Quaternion Inv(Quaternion q)
    {
        return Quaternion.Inverse(q);
    }

    public static int GetScreenWidth()
    {
        return Screen.width;
    }

    public static int GetScreenHeight()
    {
        return Screen.height;
    }
}
