/*
 * Loads Unity AssetBundles from streaming assets or a patch directory, finds the bundle that holds
 * each lowercase asset path, and caches the assets it loads. LoadStartupExclusiveBundles must run
 * first. It resets all state, registers scene dependency lists from the built-in manifest, and
 * opens the fixed startup bundles, which are kept in dedicated fields. Other bundles, such as
 * scenes or patched routes, go through _loadSingleBundle and _unloadSingleBundle, which keep
 * loadedDynamicBundles, the provider set and the shared dependency counts in step. LoadAsset and
 * LoadAssetAsyncWithCallback try the preload dictionary and a weak-reference cache before routing;
 * pending async loads are polled in Update, and their callbacks run there.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System;
using AssetBundles; //原来负责导出功能，因为方便调用一写函数，保留了下来
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;

public class BundleMgr : MonoBehaviourX {
    /// <summary>
    /// Set in Awake. When a second instance wakes, an error is logged and the newer instance
    /// replaces the older one.
    /// </summary>
    private static BundleMgr ins = null;
    public static BundleMgr Ins {
        get { return ins; }
    }

    /// <summary>
    /// Prepended to the tag of a requested sprite atlas before that atlas is loaded through
    /// ResourceMgr.
    /// </summary>
    public const string AtlasPrefix = "UIAtlas/";
    /// <summary>
    /// Built-in bundle files under streaming assets carry this extension; patched files use
    /// whatever path the patch route returns.
    /// </summary>
    public const string BundleExtOfStreamingAssets = ".mp4";
    /// <summary>
    /// Asset names inside bundles start with this. It is prepended to a lowercase path before
    /// lookup and cut off when preload keys are built.
    /// </summary>
    public const string BunldeResourcesPrefix = "assets/bundleresource/";
    /// <summary>
    /// Startup bundles held in their own fields. They never enter loadedDynamicBundles or the
    /// shared counts, and _unloadSingleBundle refuses them. Rebuilt in every Awake.
    /// </summary>
    private static HashSet<string> ExcludsiveBundleNames;

    /// <summary>
    /// Answers patched file paths, dependency lists and asset-to-bundle routes; replaced on each
    /// LoadStartupExclusiveBundles.
    /// </summary>
    BundlePatchRoute patchRouteInfo = new BundlePatchRoute();

    /// <summary>
    /// Every open non-exclusive bundle, whether it was requested directly or opened only as a
    /// dependency.
    /// </summary>
    private Dictionary<string, AssetBundle> loadedDynamicBundles = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Names requested directly through _loadSingleBundle. A bundle that is in loadedDynamicBundles
    /// but not here is held only as a dependency.
    /// </summary>
    private HashSet<string> resourcesProviderBundlesTracker = new HashSet<string>();
    /// <summary>
    /// For each dependency bundle, how many loaded bundles list it. The bundle is closed when this
    /// count falls to zero and it isn't also a provider.
    /// </summary>
    private Dictionary<string, int> sharedBundlesReferenceTracker = new Dictionary<string, int>();
    /// <summary>
    /// Full name such as scene/battle; released by the next LoadSceneBundle.
    /// </summary>
    private string currentSceneBundleName;

    /// <summary>
    /// Filled by _loadSingleStartupExclusiveBundle according to the bundle name.
    /// </summary>
    private AssetBundle baseBundle;
    private AssetBundle fontBundle;
    private AssetBundle uiAtlasBundle;
    private AssetBundle sharedBundle;
    private AssetBundle resBundle;
    private AssetBundle sfxBundle;
    private AssetBundle preloadBundle;
    /// <summary>
    /// Maps a lowercase path, without prefix or extension, to its asset; under low memory the
    /// values are null placeholders.
    /// </summary>
    private Dictionary<string, UnityEngine.Object> preloadedAssets;
    /// <summary>
    /// Holds weak references, so the cache never keeps an asset alive. It stays null until
    /// preloading finishes, and nothing is cached before that.
    /// </summary>
    private Dictionary<string, WeakReference> aliveAssets;
    /// <summary>
    /// At most one pending request per lowercase path; later callers for the same path join its
    /// delegate chain.
    /// </summary>
    private Dictionary<string, AsyncLoadAssetTask> _asyncLoadTasks = new Dictionary<string, AsyncLoadAssetTask>();

    void Awake() {
        if (null != ins) { UnityEngine.Debug.LogError("BundleMgr Instance Recreate!!"); }
        ins = this;
        ExcludsiveBundleNames = new HashSet<string>(new string[]{
            "base",
            "font",
            "res/sfx",
            "res_shared",
            "res/other"
        });
    }

    void OnEnable() {
        SpriteAtlasManager.atlasRequested += OnAtlasRequested;
    }

    void OnDisable() {
        SpriteAtlasManager.atlasRequested -= OnAtlasRequested;
    }

    /// <summary>
    /// Handler for Unity's late-binding atlas event, where Unity waits for action to supply the
    /// atlas. An empty tag returns without calling action, and the Lua event fires only after the
    /// atlas has been handed over.
    /// </summary>
    void OnAtlasRequested(string tag, System.Action<SpriteAtlas> action) {
        if (string.IsNullOrEmpty(tag)) { return; }
        SpriteAtlas atlas = ResourceMgr.Load<SpriteAtlas>(AtlasPrefix + tag);
        action(atlas);
        LuaFunSet.FireEvent("AtlasRequested", tag);
    }

    /// <summary>
    /// Resets everything LoadStartupExclusiveBundles builds. Unload(true) also destroys objects
    /// already loaded from each bundle, so references held elsewhere become destroyed objects.
    /// Pending async tasks are dropped without their callbacks.
    /// </summary>
    public void Clear() {
        _asyncLoadTasks.Clear();

        preloadedAssets = null;
        aliveAssets = null;
        currentSceneBundleName = null;

        foreach (var kv in loadedDynamicBundles) {
            var abundle = kv.Value;
            abundle.Unload(true);
        }
        // Shared dependencies live in loadedDynamicBundles too, so the loop above has already
        // closed them and both trackers can simply be emptied.
        loadedDynamicBundles.Clear();
        resourcesProviderBundlesTracker.Clear();
        sharedBundlesReferenceTracker.Clear();

        if (null != baseBundle) {
            this.baseBundle.Unload(true);
            this.baseBundle = null;
        }

        if (null != fontBundle) {
            this.fontBundle.Unload(true);
            this.fontBundle = null;
        }

        if (null != uiAtlasBundle) {
            this.uiAtlasBundle.Unload(true);
            this.uiAtlasBundle = null;
        }

        if (null != sharedBundle) {
            this.sharedBundle.Unload(true);
            this.sharedBundle = null;
        }

        if (null != sfxBundle) {
            this.sfxBundle.Unload(true);
            this.sfxBundle = null;
        }

        if (null != resBundle) {
            this.resBundle.Unload(true);
            this.resBundle = null;
        }

    }

    /// <summary>
    /// Covers base, res_shared, res/sfx and res/other; the font and UI atlas bundles aren't part of
    /// this check.
    /// </summary>
    public bool IsStartupBundleReady {
        get { return (null != (baseBundle)) && (null != sharedBundle) && (null != sfxBundle) && (null != resBundle); }
    }

    /// <summary>
    /// aliveAssets is the last thing _doPreloadHotAssets sets, so this becomes true only when that
    /// coroutine has finished.
    /// </summary>
    public bool IsPreloadDone {
        get { return (null != preloadedAssets) && (null != aliveAssets); }
    }

    /// <summary>
    /// Calls to this method are compiled only in editor builds. It rebuilds child GameObjects that
    /// mirror the trackers: one node per provider bundle, and one per shared dependency with its
    /// count in brackets. Slashes are turned into dots so the names show flat.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    void _syncDebugBundleNodes() {
        GameObjectHelper.DestroyAllChildGameObject(gameObject);

        if (this.resourcesProviderBundlesTracker.Count > 0) {
            GameObject resRootGo = new GameObject("Dynamic Res");
            resRootGo.transform.SetParent(this.transform, false);
            foreach (var v in this.resourcesProviderBundlesTracker) {
                string v_name = v.Replace('/', '.');
                GameObject go = new GameObject(v_name);
                go.transform.SetParent(resRootGo.transform, false);
            }
        }

        if (this.sharedBundlesReferenceTracker.Count > 0) {
            GameObject sharedRoot = new GameObject("Shared Ref");
            sharedRoot.transform.SetParent(this.transform, false);
            foreach (var kv in this.sharedBundlesReferenceTracker) {
                string key_name = kv.Key.Replace('/', '.');
                GameObject go = new GameObject(string.Format("{0} [{1}]", key_name, kv.Value));
                go.transform.SetParent(sharedRoot.transform, false);
            }
        }

    }


    /// <summary>
    /// Registers, with the patch route, the full dependency list of every bundle whose name starts
    /// with scene/. Returns false when the file won't open or holds no manifest. Both the manifest
    /// and the bundle are released before it returns.
    /// </summary>
    private bool _loadBuildInBundleDependciesAndRegisterSceneDeps(string path) {
        var bundle = AssetBundle.LoadFromFile(path + BundleExtOfStreamingAssets);
        if (null == bundle) {
            return false;
        }

        var manifests = bundle.LoadAllAssets<AssetBundleManifest>();
        if ((null == manifests) || (manifests.Length <= 0)) {
            bundle.Unload(true);
            return false;
        }

        var manifest = manifests[0];
        var allBundleNames = manifest.GetAllAssetBundles();
        foreach (var name in allBundleNames) {
            if (name.StartsWith("scene/")) {
                var deps = manifest.GetAllDependencies(name);
                patchRouteInfo.RegisterBuildInSceneBundleDependcies(name, deps);
            }
        }
        UnityEngine.Resources.UnloadAsset(manifest);
        bundle.Unload(true);
        return true;
    }


    /// <summary>
    /// Must run before any other loading. Returns false at the first startup bundle that fails and
    /// leaves the ones already opened in place; a missing dependency manifest is only logged.
    /// </summary>
    public bool LoadStartupExclusiveBundles(BundlePatchRoute patchRoute) {
        Clear();
        patchRouteInfo = patchRoute;

        string abOutputPath = Utility.GetPlatformForAssetBundles(Application.platform);
        var basePath = Path.Combine(Application.streamingAssetsPath, abOutputPath);
        // The manifest bundle is named after the platform folder, so the file read is
        // streamingAssets/<folder>/<folder>.mp4.
        if (!_loadBuildInBundleDependciesAndRegisterSceneDeps(Path.Combine(basePath, abOutputPath))) {
            UnityEngine.Debug.LogError("载入BuildIn Bundle依赖清单错误");
        }

        // This iterates a HashSet, so the load order of the startup bundles isn't fixed.
        foreach (var name in ExcludsiveBundleNames) {
            if (!_loadSingleStartupExclusiveBundle(name)) {
                UnityEngine.Debug.LogError(string.Format("LoadStartUpBundles Fail[{0}]", name));
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false when the name is already open as a dynamic bundle or the load fails. A name
    /// that no case below matches is logged and released with Unload(false), yet the method still
    /// returns true.
    /// </summary>
    bool _loadSingleStartupExclusiveBundle(string abName) {
        if (!this.loadedDynamicBundles.ContainsKey(abName)) {
            AssetBundle bundle = this._loadSingleBundle(abName);
            if (null != bundle) {
                switch (abName) {
                    case "base": { baseBundle = bundle; break; }
                    case "font": { fontBundle = bundle; break; }
                    case "res_shared": { sharedBundle = bundle; break; }
                    case "ui_shared": { uiAtlasBundle = bundle; break; }
                    case "res/sfx": { sfxBundle = bundle; break; }
                    case "res/prefab": { preloadBundle = bundle; break; }
                    case "res/other": { resBundle = bundle; break; }
                    default: {
                            UnityEngine.Debug.LogErrorFormat("Load Non ExclusiveBundle[{0}] In _loadStartupBundle", abName);
                            bundle.Unload(false);
                            break;
                        }
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The previous scene bundle is released before the new one is loaded, so dependencies shared
    /// by both scenes can drop to zero and be reloaded. Returns false when the scene bundle cannot be
    /// loaded.
    /// </summary>
    public bool LoadSceneBundle(string sceneName) {
        if (!string.IsNullOrEmpty(this.currentSceneBundleName)) {
            _unloadSingleBundle(this.currentSceneBundleName);
            this.currentSceneBundleName = null;
        }

        // For example, Battle becomes scene/battle, the name used in the manifest and the patch
        // route.
        this.currentSceneBundleName = string.Format("scene/{0}", sceneName.ToLower());

        // _loadSingleBundle opens the bundle and counts its dependencies; the scene itself is
        // loaded later, for example through LoadSceneAsync.
        return null != _loadSingleBundle(this.currentSceneBundleName);
    }

    /// <summary>
    /// Opens a bundle and counts its dependencies, returning null when the file won't open. There
    /// are three cases. A bundle that is already a provider returns at once without recounting. A
    /// bundle open only as a dependency is reused and just promoted to provider. Anything else is
    /// read from file. Exclusive names are read from disk on each call and are never tracked as
    /// providers.
    /// </summary>
    AssetBundle _loadSingleBundle(string abName) {
        AssetBundle bundle = null;
        bool isLoadedAsDynamic = this.loadedDynamicBundles.TryGetValue(abName, out bundle);
        bool isLoadedAsResourcesProvider = this.resourcesProviderBundlesTracker.Contains(abName);
        if (isLoadedAsDynamic && isLoadedAsResourcesProvider) {

            return bundle;
        }

        string abOutputPath = Utility.GetPlatformForAssetBundles(Application.platform);
        var basePath = Path.Combine(Application.streamingAssetsPath, abOutputPath);

        bool isExclusive = ExcludsiveBundleNames.Contains(abName);
        if (isExclusive || !isLoadedAsDynamic) {
            string patchBundlePath = null;
            // Exclusive and scene bundles take their patched path from one lookup; ordinary
            // resource bundles take it from the diff lookup.
            if (isExclusive || abName.StartsWith("scene/")) {
                patchBundlePath = patchRouteInfo.GetPatchedExclusiveBundlePath(abName);
            } else {
                patchBundlePath = this.patchRouteInfo.GetDiffResourcesBundlePath(abName);
            }

            // No patch entry means the built-in copy under streaming assets is used; a patch path
            // is relative to DOCUMENT_PATCH_DIR.
            if (string.IsNullOrEmpty(patchBundlePath)) {
                string buidInBundlePath = Path.Combine(basePath, abName + BundleExtOfStreamingAssets);
                bundle = AssetBundle.LoadFromFile(buidInBundlePath);
            } else {
                string realBundlePath = Path.Combine(DirDefine.DOCUMENT_PATCH_DIR, patchBundlePath);

                bundle = AssetBundle.LoadFromFile(realBundlePath);
            }

            if (null == bundle) {
                UnityEngine.Debug.LogErrorFormat("动态AB包 [{0}] Load 失败", abName);
                return null;
            }
        }

        if (!isExclusive) {
            if (!isLoadedAsDynamic) {
                this.loadedDynamicBundles.Add(abName, bundle);
            }

            if (!this.resourcesProviderBundlesTracker.Contains(abName)) {
                this.resourcesProviderBundlesTracker.Add(abName);
            }
        }

        // Each dependency gets one count per bundle that lists it. For example, scenes A and B
        // both list shared/x: loading A opens it with count 1, loading B raises it to 2, and
        // unloading A drops it back to 1 while it stays open.
        var dependencies = patchRouteInfo.GetPatchedBundleDependcies(abName);
        if (dependencies != null) {
            for (int i = 0; i < dependencies.Length; ++i) {
                string depBundleName = dependencies[i];
                if (!ExcludsiveBundleNames.Contains(depBundleName))  //excludsive bundle will excute this function directly
                {
                    // On the first reference, the file is opened unless it is already open as a
                    // provider, trying the patch directory before the built-in copy.
                    if (!sharedBundlesReferenceTracker.ContainsKey(depBundleName)) {
                        if (!loadedDynamicBundles.ContainsKey(depBundleName)) {
                            AssetBundle depBundle = null;
                            string patchBundlePath = patchRouteInfo.GetDiffResourcesBundlePath(depBundleName);
                            if (!string.IsNullOrEmpty(patchBundlePath)) {
                                string realBundlePath = Path.Combine(DirDefine.DOCUMENT_PATCH_DIR, patchBundlePath);

                                depBundle = AssetBundle.LoadFromFile(realBundlePath);
                            } else {
                                string buidInBundlePath = Path.Combine(basePath, depBundleName + BundleExtOfStreamingAssets);
                                depBundle = AssetBundle.LoadFromFile(buidInBundlePath);
                            }

                            if (null != depBundle) {
                                loadedDynamicBundles.Add(depBundleName, depBundle);
                            } else {
                                UnityEngine.Debug.LogErrorFormat("动态 Shared AB包 [{0}] Load 失败", depBundleName);
                            }
                        }

                        // The count starts at 1 even when the open above failed.
                        sharedBundlesReferenceTracker.Add(depBundleName, 1);
                    } else {
                        sharedBundlesReferenceTracker[depBundleName] = sharedBundlesReferenceTracker[depBundleName] + 1;
                    }
                }
            }
        }

        return bundle;
    }

    /// <summary>
    /// Reverses _loadSingleBundle for a provider. Returns false for names never requested directly
    /// and for exclusive names, and true otherwise, even when the bundle wasn't open.
    /// </summary>
    bool _unloadSingleBundle(string abName) {
        bool isLoadedAsResourcesProvider = this.resourcesProviderBundlesTracker.Contains(abName);
        if (!isLoadedAsResourcesProvider) {
            UnityEngine.Debug.LogWarningFormat("unload dynamic bunlde [{0}] NOT loadedAsResourcesProvider", abName);
            return false;
        }

        // Removed before the exclusive check, so even a refused name stops counting as a provider.
        this.resourcesProviderBundlesTracker.Remove(abName);

        bool isExclusive = ExcludsiveBundleNames.Contains(abName);
        if (isExclusive) {
            UnityEngine.Debug.LogErrorFormat("unload dynamic bunlde [{0}] Try To Unload Exclusive Bundle", abName);
            return false;
        }

        AssetBundle bundle;
        bool isLoadedAsDynamic = this.loadedDynamicBundles.TryGetValue(abName, out bundle);
        if (isLoadedAsDynamic) {
            // A bundle still listed as another bundle's dependency stays open. It is closed later,
            // when its count reaches zero, because it is no longer a provider then. Unload(false)
            // keeps assets already taken from it.
            if (!sharedBundlesReferenceTracker.ContainsKey(abName)) {
                bundle.Unload(false);
                loadedDynamicBundles.Remove(abName);
            }
        } else {
            UnityEngine.Debug.LogWarningFormat("unload dynamic bunlde [{0}] NOT Loaded", abName);
        }

        //动态依赖
        var dependencies = patchRouteInfo.GetPatchedBundleDependcies(abName);
        if (dependencies != null) {
            for (int i = 0; i < dependencies.Length; ++i) {
                string depBundleName = dependencies[i];
                if (!ExcludsiveBundleNames.Contains(depBundleName))  //excludsive bundle will excute this function directly
                {
                    int ref_count = 0;
                    if (sharedBundlesReferenceTracker.TryGetValue(depBundleName, out ref_count)) {
                        ref_count--;
                        // At zero the count is dropped, but the bundle is closed only if it isn't
                        // also requested directly; a provider is closed by its own unload.
                        if (0 >= ref_count) {
                            sharedBundlesReferenceTracker.Remove(depBundleName);
                            if (!resourcesProviderBundlesTracker.Contains(depBundleName)) {
                                AssetBundle depBundle = null;
                                if (loadedDynamicBundles.TryGetValue(depBundleName, out depBundle)) {
                                    depBundle.Unload(false);
                                    loadedDynamicBundles.Remove(depBundleName);
                                } else {
                                    UnityEngine.Debug.LogWarningFormat("unload dynamic bunlde Shared Dep[{0}] NOT Loaded", depBundleName);
                                }
                            }
                        } else {
                            sharedBundlesReferenceTracker[depBundleName] = ref_count;
                        }
                    } else {
                        UnityEngine.Debug.LogWarningFormat("unload dynamic bunlde Shared Dep[{0}] NOT Refered", depBundleName);
                    }
                }
            }
        } else {
            UnityEngine.Debug.LogFormat("动态AB包 [{0}] 无法找到依赖信息", abName);
        }

        return true;
    }

    /// <summary>
    /// Picks the bundle for a lowercase path. A patched route wins and opens that bundle through
    /// _loadSingleBundle. Otherwise the first path segment picks a startup bundle: sound/ui/click
    /// goes to the sfx bundle, rtt/x to base, font/x to font, and anything else to res/other. A
    /// path with no slash, or one starting with a slash, uses the whole string as the segment.
    /// Returns null when the chosen bundle isn't open.
    /// </summary>
    AssetBundle _routeBundle(string assetsLowerPath) {
        AssetBundle targetBundle;
        string patchDynamicBundleName = patchRouteInfo.GetPatchedAssetBundleName(assetsLowerPath);
        if (string.IsNullOrEmpty(patchDynamicBundleName)) {
            var slashIndx = assetsLowerPath.IndexOf('/');
            string assetType;
            if (slashIndx > 0) {
                assetType = assetsLowerPath.Substring(0, slashIndx);
            } else {
                assetType = assetsLowerPath;
            }
            //==========优先使用预置的bundle
            int hash_assetType = assetType.GetHashCode();
            // Segments are compared by hash against the static values below.
            if (hash_assetType == hash_sound) {
                targetBundle = this.sfxBundle;
            } else
            if (hash_assetType == hash_rtt) {
                targetBundle = this.baseBundle;
            } else
            if (hash_assetType == hash_font) {
                targetBundle = this.fontBundle;
            } else
            {
                targetBundle = this.resBundle;
            }
        } else {
            targetBundle = _loadSingleBundle(patchDynamicBundleName);
        }

        if (null != targetBundle) {
            return targetBundle;
        } else {
            UnityEngine.Debug.LogErrorFormat("[{0}] 不符合Bundle路由命名规则，无法确定所属Bundle", assetsLowerPath);
            return null;
        }
    }

    /// <summary>
    /// String hashes computed once per run and matched against the first path segment in
    /// _routeBundle.
    /// </summary>
    static int hash_font = "font".GetHashCode();
    static int hash_rtt = "rtt".GetHashCode();
    static int hash_sound = "sound".GetHashCode();
    /// <summary>
    /// Synchronous lookup in this order: preload dictionary, weak cache, then routed bundle, trying
    /// each extension ResourceMgr lists for T. Returns null when no bundle routes or no extension
    /// matches.
    /// </summary>
    public T LoadAsset<T>(string assetsPath) where T : UnityEngine.Object {
        var assetsLowerPath = assetsPath.ToLower();
        bool preforceLoadNormal = false;
        UnityEngine.Object asset;
        // The preload dictionary is consulted only when a preload bundle is open.
        if ((null != this.preloadedAssets) && (null != preloadBundle)) {
            if (this.preloadedAssets.TryGetValue(assetsLowerPath, out asset)) {
                // Under low memory, a null placeholder forces a load straight from the preload
                // bundle instead of routing. With memory to spare, a null or wrongly typed entry
                // just falls through to the weak cache and routing.
                if (!SystemUtils.IsLowMemory() || (null != asset)) {
                    T result = asset as T;
                    if (null != result) {
                        return result;
                    }
                } else {
                    preforceLoadNormal = true;
                }
            }
        }

        WeakReference asset_ref_val;
        if ((null != this.aliveAssets)) {
            if (this.aliveAssets.TryGetValue(assetsLowerPath, out asset_ref_val)) {
                // An entry whose asset was collected, or is of another type, falls through; the
                // asset is loaded again and the entry is overwritten.
                if (asset_ref_val.IsAlive) {
                    var asset_real = asset_ref_val.Target as T;
                    if (null != asset_real) {
                        return asset_real;
                    }
                }
            }
        }

        //========动态加载路由
        AssetBundle containerBundle = null;
        if (!preforceLoadNormal) {
            containerBundle = this._routeBundle(assetsLowerPath);
        } else {
            containerBundle = preloadBundle;
        }

        if (null == containerBundle) { return null; }
        // For example, UI/Panel becomes assets/bundleresource/ui/panel, and then each extension is
        // appended until one loads.
        var assetPathInLoad = BunldeResourcesPrefix + assetsLowerPath;
        foreach (var ext in ResourceMgr.GetAssetExtSet<T>()) {
            var withExtPath = assetPathInLoad + ext;
            var asset_t = containerBundle.LoadAsset<T>(withExtPath);
            // Uses Unity's object truthiness, so a missing or destroyed asset counts as false.
            if (asset_t) {
                // Cached only once preloading has created aliveAssets.
                if (null != this.aliveAssets) {
                    this.aliveAssets[assetsLowerPath] = new WeakReference(asset_t);
                }

                return asset_t;
            } else {
                continue;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns false without a preload bundle. Otherwise it starts the coroutine and returns at
    /// once, so completion is seen through IsPreloadDone.
    /// </summary>
    public bool PreloadHotAssets() {
        if (null == preloadBundle) { return false; }
        StartCoroutine(this._doPreloadHotAssets());
        return true;
    }

    IEnumerator _doPreloadHotAssets() {
        var assetNames = preloadBundle.GetAllAssetNames();
        foreach (var name in assetNames) {
            UnityEngine.Debug.LogWarningFormat("preload assets [{0}]", name);
        }
        preloadedAssets = new Dictionary<string, UnityEngine.Object>(assetNames.Length);
        int bunldeResourcesPrefixLength = BunldeResourcesPrefix.Length;
        // With memory to spare, every asset is loaded up front. Under low memory, only the keys
        // are registered and LoadAsset reads the preload bundle on demand.
        if (!SystemUtils.IsLowMemory()) {
            var requstor = preloadBundle.LoadAllAssetsAsync();
            yield return requstor;
            // allAssets also holds sub-assets, such as a texture's sprites, in no set order, so each
            // name takes its own asset, already loaded by the request. Duplicate keys, such as the
            // same path with two extensions, keep the first.
            for (int i = 0; i < assetNames.Length; ++i) {
                var name = assetNames[i];
                int dotIndx = name.LastIndexOf('.');
                // Strips the 22-character prefix and the extension, so
                // assets/bundleresource/ui/panel.prefab gives ui/panel. Each name must start with
                // the prefix and have a dot after it.
                string assetPathKey = name.Substring(bunldeResourcesPrefixLength, dotIndx - bunldeResourcesPrefixLength);
                if (!preloadedAssets.ContainsKey(assetPathKey)) {
                    preloadedAssets.Add(assetPathKey, preloadBundle.LoadAsset(name));
                }
            }
        } else {
            for (int i = 0; i < assetNames.Length; ++i) {
                var name = assetNames[i];
                int dotIndx = name.LastIndexOf('.');
                string assetPathKey = name.Substring(bunldeResourcesPrefixLength, dotIndx - bunldeResourcesPrefixLength);
                if (!preloadedAssets.ContainsKey(assetPathKey)) {
                    preloadedAssets.Add(assetPathKey, null);
                }
            }
        }
        // Created last, which marks preloading as done for IsPreloadDone and turns on the weak
        // cache.
        aliveAssets = new Dictionary<string, WeakReference>(1000);//实例化动态Asset资源存活容器
    }

    /// <summary>
    /// Raises the background loading priority for the load, restores it afterwards and logs the
    /// elapsed milliseconds. Single mode replaces every open scene, and the Lua event fires once
    /// the operation completes.
    /// </summary>
    IEnumerator _doLoadScene(string sceneName, string loadedEventName) {
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        var defaultPriority = Application.backgroundLoadingPriority;
        Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;

        var loadSceneOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
        yield return loadSceneOp;

        Application.backgroundLoadingPriority = defaultPriority;
        stopWatch.Stop();
        UnityEngine.Debug.LogWarningFormat("[LoadSceneAsync]({0}) [{1}]ms", sceneName, stopWatch.ElapsedMilliseconds);

        LuaFunSet.FireEvent(loadedEventName, null);
    }

    /// <summary>
    /// Always returns true; completion is reported only through the named Lua event. A scene inside
    /// a bundle can be loaded by name only after LoadSceneBundle has opened that bundle.
    /// </summary>
    public bool LoadSceneAsync(string sceneName, string loadedEventName) {
        this.StartCoroutine(this._doLoadScene(sceneName, loadedEventName));
        return true;
    }

    public delegate void AsyncLoadDelegate(UnityEngine.Object obj);

    /// <summary>
    /// One pending async request; callers for the same path share it through a multicast delegate.
    /// </summary>
    class AsyncLoadAssetTask {
        public AsyncLoadDelegate delegates;
        public AssetBundleRequest bundleRequest;

        public void AddDelegate(AsyncLoadDelegate d) { this.delegates += d; }

        public UnityEngine.Object asset {
            // Null without a request. isDone is true in that case, so such a task is removed on
            // the next poll.
            get { return null != bundleRequest ? (bundleRequest.asset) : null; }
        }

        public bool isDone {
            get { return (null != bundleRequest) ? bundleRequest.isDone : true; }
        }

        /// <summary>
        /// Runs the combined callbacks once with the loaded asset. Nothing runs for a null asset,
        /// and an exception from a callback is logged instead of escaping Update.
        /// </summary>
        public void Excute() {
            if (null != bundleRequest) {
                if (bundleRequest.asset != null && null != this.delegates) {
                    try {
                        this.delegates(bundleRequest.asset);
                    } catch (Exception e) {
                        UnityEngine.Debug.LogError(e.ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asynchronous counterpart of LoadAsset that checks the weak cache before the preload
    /// dictionary. A hit calls back before returning; otherwise the callback waits for Update. When
    /// nothing routes or no extension matches, the callback is never called.
    /// </summary>
    public void LoadAssetAsyncWithCallback<T>(string assetsPath, System.Action<T> callback) where T : UnityEngine.Object {
        var assetPathLower = assetsPath.ToLower();
        WeakReference aliveAssetRef;
        if ((null != this.aliveAssets)) {
            if (this.aliveAssets.TryGetValue(assetPathLower, out aliveAssetRef)) {
                if (aliveAssetRef.IsAlive) {
                    var asset = aliveAssetRef.Target as T;
                    if (null != asset) {
                        if (null != callback) { callback(asset); }
                        return;
                    }
                }
            }
        }

        bool preforceLoadNormal = false;
        UnityEngine.Object preloadedAsset;
        if ((null != this.preloadedAssets) && (null != preloadBundle)) {
            if (this.preloadedAssets.TryGetValue(assetPathLower, out preloadedAsset)) {
                if (!SystemUtils.IsLowMemory() || (null != preloadedAsset)) {
                    var asset = preloadedAsset as T;
                    if (null != asset) {
                        if (null != callback) { callback(asset); }
                        return;
                    }
                } else {
                    preforceLoadNormal = true;
                }
            }
        }

        AsyncLoadAssetTask foundTask = null;
        // An existing task for the path is joined instead of starting a second request.
        if (!_asyncLoadTasks.TryGetValue(assetPathLower, out foundTask)) {
            //========动态加载路由
            AssetBundle containerBundle = null;
            if (!preforceLoadNormal) {
                containerBundle = this._routeBundle(assetsPath.ToLower());
            } else {
                containerBundle = preloadBundle;
            }

            if (null == containerBundle) { return; }
            var assetPathInLoad = BunldeResourcesPrefix + assetPathLower;
            foreach (var ext in ResourceMgr.GetAssetExtSet<T>()) {
                var withExtPath = assetPathInLoad + ext;

                // Checking Contains avoids starting requests for extensions the bundle lacks.
                if (!containerBundle.Contains(withExtPath)) { continue; }

                var assetRequestIns = containerBundle.LoadAssetAsync<T>(withExtPath);
                // A request that completed at once with no asset moves on to the next extension.
                if (null == assetRequestIns || (assetRequestIns.isDone && null == assetRequestIns.asset)) {
                    continue;
                }

                //添加 Asset加载缓存
                foundTask = new AsyncLoadAssetTask();
                foundTask.bundleRequest = assetRequestIns;
                _asyncLoadTasks[assetPathLower] = foundTask;
                break;
            }
        }

        if (null != foundTask && null != callback) {
            foundTask.AddDelegate(delegate (UnityEngine.Object obj) {
                // A caller joining a task that was started for another type gets null from this
                // cast.
                var asset = obj as T;
                callback(asset);
            });
        }
    }

    /// <summary>
    /// Finished tasks are collected and removed after the loop, because removing entries from a
    /// Dictionary while enumerating it throws. The loop runs over a copy, since a callback may
    /// start another load and add a task.
    /// </summary>
    private void handleFinishedAsyncLoadTask(Dictionary<string, AsyncLoadAssetTask> tasks) {
        HashSet<string> blackKeys = null;
        foreach (var kv in new List<KeyValuePair<string, AsyncLoadAssetTask>>(tasks)) {
            var resPathKey = kv.Key;
            var task = kv.Value;

            bool shouldKeepTask = true;
            if (task == null) {
                shouldKeepTask = false;
            } else if (task.isDone) {
                UnityEngine.Object asset = task.asset;
                if (null != asset) {
                    // When aliveAssets exists, the weak cache is filled before the callbacks run.
                    // A callback that asks for the same path again is then served from the cache
                    // rather than joining this task, which is removed below.
                    if (null != this.aliveAssets) {
                        this.aliveAssets[resPathKey] = new WeakReference(asset);
                    }
                    task.Excute();
                }
                // Finished tasks are dropped even when the asset came back null, and in that case
                // no callback runs.
                shouldKeepTask = false;
            }

            if (!shouldKeepTask) {
                if (null == blackKeys) {
                    blackKeys = new HashSet<string>();
                }
                if (!blackKeys.Contains(resPathKey)) {
                    blackKeys.Add(resPathKey);
                }
            }
        }

        if (null != blackKeys) {
            foreach (var k in blackKeys) { tasks.Remove(k); }
        }
    }

    /// <summary>
    /// Polls pending requests each frame, so callbacks run on the main thread up to a frame after
    /// loading finishes.
    /// </summary>
    void Update() {
        if (_asyncLoadTasks.Count > 0) {
            handleFinishedAsyncLoadTask(_asyncLoadTasks);
        }
    }
}
