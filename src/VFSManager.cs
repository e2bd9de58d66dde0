/*
 * Keeps the mounted packages in a dictionary keyed by package name and routes reads to them: the
 * part of a path before its first slash picks the package, and the rest is looked up inside it.
 * LoadAllPackage rebuilds the set from VFSRuntimeMap. It names each package after its file name
 * and adds the Lua package as "LuaScript". All package files are opened from
 * DirDefine.DOCUMENT_DIR, so they have to be released there first. Package names match
 * case-sensitively, while VFSPackage lowercases the inner path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

//=========Begin while operation setup========

//Check the vfs files
//Mount all files into memory(Dictionary)

//=========End while operation setup========

public class VFSManager : ZBSingleton<VFSManager>
{
    /// <summary>
    /// Only LoadPackage adds entries and only the unload methods remove them; Dictionary.Add throws
    /// on a name already present.
    /// </summary>
    private Dictionary<string, VFSPackage> packages = new Dictionary<string, VFSPackage>();

    public VFSManager() { }

    #region Interface for runtime

    //return first path-fold in filename
    public string GetRootPackageName(string filename, out string innerPath)
    {
        // "LuaScript/ui/main.lua" gives package "LuaScript" and inner path "ui/main.lua"; a name
        // with no slash, or one starting with a slash, yields an empty package name that both
        // readers reject.
        int pos = filename.IndexOf('/');
        if (pos == -1)
        {
            innerPath = string.Empty;
            return string.Empty;
        }

        string packageName = filename.Substring(0, pos);
        innerPath = filename.Substring(pos + 1);
        return packageName;
    }

    /// <summary>
    /// 自带文本方式读取 Access Text File in the packages
    /// 线上所有 lua code ， 生产环境的Lua文件读取
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public string ReadText(string filename)
    {
        // A missing package, a missing entry and an empty entry all come back as string.Empty, so
        // the caller cannot tell them apart.
        string innerPath;
        string packageName = GetRootPackageName(filename, out innerPath);
        if (packageName.Length == 0)
        {
            return string.Empty;
        }

        VFSPackage pkg;
        if (!packages.TryGetValue(packageName, out pkg))
        {
            return string.Empty;
        }
        return pkg.ReadText(innerPath);
    }
    /// <summary>
    /// Read Raw File Bytes
    /// 保存的数据文件 ，各种模式下的，都是通过这个进行读取
    /// 访问 VFS 一类的虚拟文件系统
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public byte[] ReadBytes(string filename)
    {
        // Unlike ReadText, failures come back as null, with a warning logged here or in
        // VFSPackage.ReadBytes.
        string innerPath;
        string packageName = GetRootPackageName(filename, out innerPath);
        if (packageName.Length == 0)
        {
            Debug.LogWarning(string.Format("Read Fail, packageName={0}", packageName));
            return null;
        }

        VFSPackage pkg;
        if (!packages.TryGetValue(packageName, out pkg))
        {
            Debug.LogWarning(string.Format("Read Fail, can't found package: {0}", packageName));
            return null;
        }

        return pkg.ReadBytes(innerPath);
    }
    
    /// <summary>
    /// 自加载单个压缩包 Document VFS Only
    /// </summary>
    private bool LoadPackage(string packageName, string vfsFileName, bool fullReadStream)
    {
        string pathName = Path.Combine(DirDefine.DOCUMENT_DIR, vfsFileName);
        if (!File.Exists(pathName))
        {
            Debug.LogErrorFormat("VFS file[{0}] not exist", pathName);
            return false;
        }

        // Opened without the MD5 check.
        VFSPackage pkg = new VFSPackage();
        pkg.Load(pathName, fullReadStream, false);
        packages.Add(packageName, pkg);
        return true;
    }

    private bool LoadPackage(string vfsFileName, bool fullReadStream)
    {
        string packName = Path.GetFileNameWithoutExtension(vfsFileName);
        return this.LoadPackage(packName, vfsFileName, fullReadStream);
    }
    
    //根据VFSConfig生成的VFSMap来加载VFS
    public void LoadAllPackage()
    {
        // Clearing first lets the same names be added again without Dictionary.Add throwing on a
        // repeat.
        UnloadAllPackage();
        var allVFSCfg = VFSRuntimeMap.AllVFSConfig;

        for (int i = 0; i < allVFSCfg.Count; i++)
        {
            var cfg = allVFSCfg[i];
            LoadPackage(cfg.documentPathname, cfg.fullReadStream);
        }

        // Mounted last under the fixed name "LuaScript", always in full-read mode, whatever its
        // file is called.
        LoadPackage("LuaScript", VFSRuntimeMap.LuaVFSRuntimePath, true);
    }

    /// <summary>
    /// 卸载压缩包
    /// </summary>
    /// <param name="packageName"></param>
    /// <returns></returns>
    public bool UnloadPackage(string packageName)
    {
        VFSPackage pkg;
        if (packages.TryGetValue(packageName, out pkg))
        {
            pkg.Unload();
            packages.Remove(packageName);
            return true;
        }
        return false;
    }
    /// <summary>
    /// 卸载所有压缩包
    /// </summary>
    public void UnloadAllPackage()
    {
        // Each package drops its indexes before the dictionary is cleared.
        foreach (var child in packages)
        {
            var pkg = child.Value;
            pkg.Unload();
        }

        packages.Clear();
    }

    #endregion
}
