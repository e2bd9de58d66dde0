/*
 * Maintains the runtime routing tables for hot-patch asset bundles, which PatchDesc describes.
 * ApplyPatch first loads the patch's dependency manifest bundle and records each listed bundle's
 * dependencies. It then sorts every listed bundle by name prefix: diff bundles have their asset
 * names indexed into an asset-id-to-bundle map, and the other bundles are recorded as exclusive
 * bundles. Every table is keyed by lower-cased bundle name, and the Get methods return null for
 * unknown keys. Applying patches in ascending version order lets later patches replace earlier
 * records; only registerBundle's version check guards against going backwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
/*
 * BundlePatchRoute
 * 热补丁模块提供下列身份:
 *     1.独占性Bundle
 *           1)记录bundle的存档路径(RecordPath)
 *     2.映射资源ID
 *           1)维护一个映射表: 资源ID - bundle名
 *     3.全局维护依赖性
 */

/*
 * 热更新数据集合 描述
 */

public class PatchDesc : ScriptableObject
{
    public int sourceBuildCode;//策划定义版本，老版本
    /// <summary>
    /// Four-element version arrays: ApplyPatch wraps destVersion in a VersionData and stamps it on
    /// every bundle it registers, while sourceVersion is only printed in the log line.
    /// </summary>
    public int[] sourceVersion = new int[4];

    public int destBuildCode;//策划版本
    public int[] destVersion = new int[4];//目标版本，自动生成

    /// <summary>
    /// Relative bundle paths under the patch directory, also used as bundle names; entries that
    /// start with DiffPatchBundleNamePrefix are diff bundles, and all others are exclusive bundles.
    /// </summary>
    public string[] bundleList;//补丁列表，Bundle资源名

    public void SetDesc(int[] _srcVersion, int _srcCode, int[] _destVersion, int _destCode, string[] _bundleList)
    {
        // The arrays are stored by reference, not copied, so the caller's later edits to them show
        // through in this asset.
        sourceVersion = _srcVersion;
        sourceBuildCode = _srcCode;
        destVersion = _destVersion;
        destBuildCode = _destCode;
        bundleList = _bundleList;
    }

    public string DiffPatchBundleNamePrefix
    {
        get
        {
            // For example, destBuildCode 12 gives "p_12/", which ApplyPatch compares
            // case-sensitively against each bundleList entry.
            string prefix = string.Format("p_{0}/", destBuildCode);
            return prefix;
        }
    }

    public string PatchDepAsset
    {
        get
        {
            // With build code 12 this yields "p_12/dep", the manifest bundle that ApplyPatch must
            // load before it registers anything.
            string pathchdep = DiffPatchBundleNamePrefix + "dep";
            return pathchdep;
        }
    }
}




public class BundlePatchRoute
{
    //独立资源
    private Dictionary<string, PatchedBundleRecord> exclusiveBundles = new Dictionary<string, PatchedBundleRecord>();

    //非独立资源的补丁
    private Dictionary<string, PatchedBundleRecord> diffResourcesBundles = new Dictionary<string, PatchedBundleRecord>();
    /// <summary>
    /// Maps an asset id (a path with its prefix and extension removed) to the lower-cased name of
    /// the diff bundle that holds it; the most recently registered bundle wins.
    /// </summary>
    private Dictionary<string, string> diffAssetBundleMap = new Dictionary<string, string>();

    //补丁文件Bundle的依赖性数据
    private Dictionary<string, string[]> bundleDependcies = new Dictionary<string, string[]>();

    /// <summary>
    /// Keys are stored lower-case but are not lower-cased here, so callers must pass lower-case
    /// names or they get null.
    /// </summary>
    public string GetPatchedExclusiveBundlePath(string ABName)
    {
        PatchedBundleRecord record;
        if (!this.exclusiveBundles.TryGetValue(ABName, out record)) return null;
        return record.bundleFilePath;
    }

    public string GetDiffResourcesBundlePath(string ABName)
    {
        PatchedBundleRecord record;
        if (!this.diffResourcesBundles.TryGetValue(ABName, out record)) return null;
        return record.bundleFilePath;
    }

    public string GetPatchedAssetBundleName(string assetPath)
    {
        string ABName;
        if (!this.diffAssetBundleMap.TryGetValue(assetPath, out ABName)) return null;
        return ABName;
    }

    /// <summary>
    /// Returns the stored array itself, not a copy; the name must already be lower-case to match.
    /// </summary>
    public string[] GetPatchedBundleDependcies(string ABName)
    {
        string[] deps;
        if (!this.bundleDependcies.TryGetValue(ABName, out deps)) return null;
        return deps;
    }

    /// <summary>
    /// The first registration wins: a duplicate name returns false and keeps the existing entry,
    /// whereas loadPatchBundleDep replaces entries freely.
    /// </summary>
    public bool RegisterBuildInSceneBundleDependcies(string ABName, string[] dep)
    {
        ABName = ABName.ToLower();
        if (this.bundleDependcies.ContainsKey(ABName))
        {
            return false;
        }
        this.bundleDependcies.Add(ABName, dep);
        return true;
    }

    /// <summary>
    /// Shared by both bundle kinds: it inserts a new record, or updates an existing one in place
    /// when overwriting is allowed and the new version is not older.
    /// </summary>
    private bool registerBundle(string ABName, string bundleFilePath, VersionData patchVersion, Dictionary<string, PatchedBundleRecord> bundleMap, bool allowOverwrite, StringBuilder logBuilder)
    {
        ABName = ABName.ToLower();

        PatchedBundleRecord record;
        if(bundleMap.TryGetValue(ABName, out record))
        {
            if(!allowOverwrite)
            {
                Debug.LogErrorFormat("BundlePatchRoute.registerBundle Overwrite [{0}] NOT ALLOWED. Recent[{1}] Patch[{2}]", ABName, record.recentVersion.ToString(), patchVersion.ToString());
                return false;
            }
            // An older patch cannot replace a newer record; when Great reports the stored version
            // above the patch version, registration fails and ApplyPatch aborts.
            if (record.recentVersion.Great(patchVersion))
            {
                Debug.LogErrorFormat("BundlePatchRoute.RegisterExclusiveBundle Bad Ver For [{0}]. Recent[{1}] Patch[{2}]", ABName, record.recentVersion.ToString(), patchVersion.ToString());
                return false;
            }
            // The existing record object is changed in place, so anything holding a reference to
            // it sees the new path and version.
            record.bundleFilePath = bundleFilePath;
            record.recentVersion.SetValue(patchVersion);
        }
        else
        {
            bundleMap.Add(ABName, new PatchedBundleRecord(bundleFilePath, patchVersion));
        }
        return true;
    }

    private bool registerExclusiveBundle(string ABName, string bundleFilePath, VersionData patchVersion, StringBuilder logBuilder)
    {
        //bundle文件名,不存在时检查,不作校验
        string bundlePathAbs = Path.Combine(DirDefine.DOCUMENT_PATCH_DIR, bundleFilePath);
        // Only existence is checked; the file's content is not verified here.
        FileInfo fi = new FileInfo(bundlePathAbs);
        if (!fi.Exists)
        {
            Debug.LogErrorFormat("ExclusiveBundle Missing [{0}] Ver[{1}]", bundleFilePath, patchVersion.ToString());
            return false;
        }

        // Exclusive bundles may be re-registered by a later patch.
        bool successful = this.registerBundle(ABName, bundleFilePath, patchVersion, exclusiveBundles, true, logBuilder);

        return successful;
    }

    private bool registerDiffAssetBundle(string ABName, string bundleFilePath, VersionData patchVersion, StringBuilder logBuilder)
    {
        ABName = ABName.ToLower();

        string bundlePathAbs = Path.Combine(DirDefine.DOCUMENT_PATCH_DIR, bundleFilePath);

        // Bundles whose names end in "_shared" are not opened, so none of their assets enter
        // diffAssetBundleMap; only the file's existence is checked.
        if (!ABName.EndsWith("_shared"))
        {
            AssetBundle ab = AssetBundle.LoadFromFile(bundlePathAbs);
            if(null == ab)
            {
                Debug.LogErrorFormat("DiffAssetBundle Load AB Failed [{0}] Ver[{1}]", bundleFilePath, patchVersion.ToString());
                return false;
            }
            // Strips a fixed 22-character prefix: "assets/bundleresource/ui/icon.png" has its last
            // dot at 29, giving Substring(22, 7) = "ui/icon". When the last dot is at or before
            // position 22, the full name is used as the id.
            int ruleLen = "assets/bundleresource/".Length;

            string[] references = ab.GetAllAssetNames();
            foreach (var it in references)
            {
                int dotIndex = it.LastIndexOf('.');
                string id;
                if (dotIndex > ruleLen)
                {
                    id = it.Substring(ruleLen, dotIndex - ruleLen);
                }
                else
                {
                    id = it;
                }
                if (!this.diffAssetBundleMap.ContainsKey(id))
                {
                    this.diffAssetBundleMap.Add(id, ABName);
                }
                else
                {
                    this.diffAssetBundleMap[id] = ABName;
                }
            }
            // Only the asset names were needed, so the bundle and any objects loaded from it are
            // unloaded at once.
            ab.Unload(true);
        }
        else
        {
            FileInfo fi = new FileInfo(bundlePathAbs);
            if (!fi.Exists)
            {
                Debug.LogErrorFormat("DiffAssetBundle Missing [{0}] Ver[{1}]", bundleFilePath, patchVersion.ToString());
                return false;
            }
        }

        // Overwriting is disallowed here, so the same diff bundle name registered a second time
        // fails and aborts ApplyPatch.
        bool successful = this.registerBundle(ABName, bundleFilePath, patchVersion, diffResourcesBundles, false, logBuilder);
        if (!successful)
        {
            return false;
        }
        return true;
    }

    private bool loadPatchBundleDep(string depBundlePath, string[] patchBundles, VersionData patchVersion)
    {
        //依赖性文件Bundle,MainManifest描述及依赖性
        string bundlePathAbs = Path.Combine(DirDefine.DOCUMENT_PATCH_DIR, depBundlePath);
        // The bundle at PatchDepAsset must contain an AssetBundleManifest; if the bundle fails to
        // load or holds no manifest, the whole patch is rejected.
        AssetBundle ab = AssetBundle.LoadFromFile(bundlePathAbs);
        if (null == ab)
        {
            return false;
        }
        AssetBundleManifest[] mani = ab.LoadAllAssets<AssetBundleManifest>();
        if (null == mani || mani.Length <= 0)
        {
            ab.Unload(true);
            return false;
        }
        // Only the first manifest in the bundle is used.
        AssetBundleManifest manifest = mani[0];
        for (int i = 0; i < patchBundles.Length; ++i)
        {
            string key = patchBundles[i].ToLower();
            // Unity's GetAllDependencies returns both direct and indirect dependencies, so the
            // stored array is the complete closure for that bundle.
            string[] depArr = manifest.GetAllDependencies(key);
            if(this.bundleDependcies.ContainsKey(key))
            {
                this.bundleDependcies[key] = depArr;
            }
            else
            {
                this.bundleDependcies.Add(key, depArr);
            }
        }
        ab.Unload(true);
        return true;
    }

    public bool ApplyPatch(PatchDesc currentPatchDesc)
    {
        // This single version object is passed to every registration below, so all bundles from
        // one patch share the same version stamp.
        VersionData patchVersion = new VersionData(currentPatchDesc.destVersion);

        Debug.LogWarningFormat("P_[{0}]_[{1}]", new VersionData(currentPatchDesc.sourceVersion).ToString(), patchVersion.ToString());
        //1.加载bundle依赖描述文件,Manifest + 绝对的依赖性Hash表
        //此为强制状态,加载失败则放弃补丁包
        if (!loadPatchBundleDep(currentPatchDesc.PatchDepAsset, currentPatchDesc.bundleList, patchVersion))
        {
            Debug.LogErrorFormat("loadPatchBundleDep Failed! Ver[{0}]", patchVersion.ToString());
            return false;
        }

        // Dependencies are loaded before any bundle is routed; a manifest failure therefore leaves
        // the routing tables untouched.
        string diffPrefix = currentPatchDesc.DiffPatchBundleNamePrefix;

        StringBuilder exclusiveLog = new StringBuilder();
        StringBuilder diffResLog = new StringBuilder();

        int exclusiveCount = 0;
        int diffResCount = 0;

        for (int i = 0; i < currentPatchDesc.bundleList.Length; ++i)
        {
            string bundleName = currentPatchDesc.bundleList[i];
            // The prefix test runs on the name as listed, before lower-casing, so a diff bundle's
            // prefix must match "p_<code>/" exactly.
            if (bundleName.StartsWith(diffPrefix))
            {
                //2.处理常规资源文件补丁
                if (!this.registerDiffAssetBundle(bundleName, bundleName, patchVersion, diffResLog))
                {
                    // Returns at the first failure; bundles registered earlier in this loop, and
                    // the dependency entries already written, stay in place.
                    return false;
                }
                ++diffResCount;
            }
            else
            {
                //处理独立的资源Bundle
                if (!this.registerExclusiveBundle(bundleName, bundleName, patchVersion, exclusiveLog))
                {
                    return false;
                }
                ++exclusiveCount;
            }
        }

        return true;
    }
}
