/*
 * Resolves where the Lua script VFS, the table-data VFS and the local version file live, and
 * reads, writes or deletes that version file under DirDefine.DOCUMENT_DIR. Lua script names depend
 * on process bitness: the matching build is preferred, the other one is used only when the BCTrans
 * asset is also bundled, and a plain LuaScript name is the last resort. Existence checks load the
 * candidate from Resources and unload it at once.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
public static class VFSRuntimeMap {
    public const string VFS_RUNTIME_DIR = "BinaryData/Stream/";
    public const string BYTES_POSTFIX = ".bytes";
    const string localVersionFilename = "BinaryData/Config/Version.bytes";

    public static string PreferredLuaVFSName {
        get {
            // 64-bit processes prefer LuaScript64 and 32-bit ones LuaScript32; BackupLuaVFSName
            // returns the opposite name.
            var name = SystemUtils.Is64BitsApp() ? "LuaScript64": "LuaScript32";
            return name;
        }
    }
    public static string BackupLuaVFSName
    {
        get{
            var name = SystemUtils.Is64BitsApp() ? "LuaScript32" : "LuaScript64";
            return name;
        }
    }

    /// <summary>
    /// True only when both the other-bitness VFS asset and the BCTrans asset exist in Resources.
    /// </summary>
    public static bool LuaVFSBCPatchValid
    {
        get{
            var vfsRes = Resources.Load<TextAsset>(VFS_RUNTIME_DIR + BackupLuaVFSName);
            if (vfsRes != null)
            {
                Resources.UnloadAsset(vfsRes);
                var bcTransRes = Resources.Load<TextAsset>(LuaByteCodeTransAssetPath);
                if(null != bcTransRes)
                {
                    Resources.UnloadAsset(bcTransRes);
                    return true;
                }
                return false;
            }
            return false;
        }
    }

    public static string LuaVFSPreferredAssetPath
    {
        get{
            return VFS_RUNTIME_DIR + PreferredLuaVFSName;
        }
    }

    /// <summary>
    /// Example: a 64-bit app without LuaScript64 but with LuaScript32 and BCTrans resolves to
    /// BinaryData/Stream/LuaScript32; without BCTrans it resolves to BinaryData/Stream/LuaScript.
    /// </summary>
    public static string LuaVFSActualAssetPath
    {
        get{
            var vfsRes = Resources.Load<TextAsset>(LuaVFSPreferredAssetPath);
            if (vfsRes != null)
            {
                Resources.UnloadAsset(vfsRes);
                return LuaVFSPreferredAssetPath;
            }
            else{
                if(LuaVFSBCPatchValid)
                {
                    return VFS_RUNTIME_DIR + BackupLuaVFSName;
                }
                return "BinaryData/Stream/LuaScript";
            }
        }
    }
    public static string LuaByteCodeTransAssetPath
    {
        get{
            return "BinaryData/Stream/BCTrans";
        }
    }

    /// <summary>
    /// Unlike the asset-path properties, this checks the document folder on disk, returns a path
    /// relative to it, and never tries the other bitness.
    /// </summary>
    public static string LuaVFSRuntimePath
    {
        get{
            var path = VFS_RUNTIME_DIR + PreferredLuaVFSName + BYTES_POSTFIX;
            var fullPath = Path.Combine(DirDefine.DOCUMENT_DIR, path);
            if (File.Exists(fullPath))
            {
                return path;
            }
            else
            {
                Debug.LogWarning("Lua BC VFS NOT FOUND, try use SRC VFS");
                return "BinaryData/Stream/LuaScript.bytes";
            }
        }
    }

    /// <summary>
    /// Builds a new list on each read; it holds one entry, for the table data, read in full.
    /// </summary>
    public static List<VFSRuntimeConfig> AllVFSConfig {
        get {
            var allConfig = new List<VFSRuntimeConfig>();
            allConfig.Add(new VFSRuntimeConfig("BinaryData/Stream/TableData", true));
            return allConfig;
        }
    }

    /// <summary>
    /// A missing file yields a default VersionData rather than null.
    /// </summary>
    public static VersionData ReadVersionData(string filename) {
        var versionData = new VersionData();
        var fullPath = Path.Combine(DirDefine.DOCUMENT_DIR, filename);
        if (File.Exists(fullPath)) {
            versionData.Load(File.ReadAllText(fullPath));
        }
        return versionData;
    }

    /// <summary>
    /// Deletes any old file and creates its folder before writing; any exception is logged and the
    /// method returns false.
    /// </summary>
    public static bool WriteVersionData(string filename, VersionData versionData) {
        var fullPath = Path.Combine(DirDefine.DOCUMENT_DIR, filename);
        try {
            BaseHelper.ForceDeleteFile(fullPath);
            BaseHelper.MakDirValid(Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, versionData.ToString());
        }
        catch (Exception e) {
            UnityEngine.Debug.LogErrorFormat("WriteVersionData Fail:{0}, {1}", filename, e.ToString());
            return false;
        }
        return true;
    }

    public static VersionData ReadLocalVersionData() {
        return ReadVersionData(localVersionFilename);
    }

    public static bool WriteLocalVersionData(VersionData versionData) {
        return WriteVersionData(localVersionFilename, versionData);
    }

    public static bool DeleteLocalVersionData()
    {
        var fullPath = Path.Combine(DirDefine.DOCUMENT_DIR, localVersionFilename);
        try
        {
            BaseHelper.ForceDeleteFile(fullPath);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogErrorFormat("DeleteLocalVersionData Fail:{0}, {1}", localVersionFilename, e.ToString());
            return false;
        }
        return true;
    }
}
