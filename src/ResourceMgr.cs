/*
 * Loads assets by path, trying BundleMgr's asset bundles first and then Unity's Resources folder.
 * It also maps asset types to the file extensions they may have, throttles
 * Resources.UnloadUnusedAssets, and offers helpers that load a texture, material or render texture
 * and attach it to a component on a GameObject. The synchronous helpers go through Load and return
 * false when the object, its component or the loaded asset is missing. Asynchronous loads are
 * handed to BundleMgr only and have no Resources fallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using D = UnityEngine.Debug;
using U2D = UnityEngine.U2D;
using UI = UnityEngine.UI;

public class ResourceMgr : ZBSingleton<ResourceMgr>
{
	public const char PATH_SYMBOLE = '/';
    /// <summary>
    /// Seconds that must pass between non-forced unloads; SetMinUnloadAssetsInterval changes it at
    /// runtime.
    /// </summary>
    private static float minUnloadAssetsInterval = 30f;
    private static float lastUnloadAssetsTick = 0f;

    //类名 在 自定义标记缓存过滤器使用
    private static Dictionary<Type, string[]> AssetsTypeExtMap = new Dictionary<Type, string[]>();
    /// <summary>
    /// Fallback extension list returned by GetAssetExtSet for types that have no entry in
    /// AssetsTypeExtMap.
    /// </summary>
    private static string[] allExts = new string[]{
        ".prefab",
        ".spriteatlas",
        ".jpg",
        ".png",
        ".ttf",
        ".otf",
        ".mp3",
        ".wav",
        ".mat",
        ".controller",
        ".bytes",
        ".asset",
        ".rendertexture",
    };
    static ResourceMgr()
    {
        AssetsTypeExtMap.Clear();
        AssetsTypeExtMap.Add(typeof(GameObject), new string[] { ".prefab" });
        AssetsTypeExtMap.Add(typeof(U2D.SpriteAtlas), new string[]{ ".spriteatlas" });
        AssetsTypeExtMap.Add(typeof(Texture2D), new string[] { ".png", ".jpg" });
        AssetsTypeExtMap.Add(typeof(Sprite), new string[] { ".png", ".jpg" });
        AssetsTypeExtMap.Add(typeof(Material), new string[] { ".mat" });
        AssetsTypeExtMap.Add(typeof(AudioClip), new string[] { ".wav", ".mp3" });
        AssetsTypeExtMap.Add(typeof(Texture), new string[] { ".png", ".jpg", ".rendertexture" });
        AssetsTypeExtMap.Add(typeof(Font), new string[] { ".ttf", ".otf" });
        AssetsTypeExtMap.Add(typeof(Animator), new string[] { ".controller" });
        // ".txt" is listed for TextAsset but does not appear in allExts.
        AssetsTypeExtMap.Add(typeof(TextAsset), new string[] { ".bytes", ".txt" });
        AssetsTypeExtMap.Add(typeof(DirtyWordsList), new string[] { ".asset" });
    }

    public ResourceMgr() { }

    private void Clear()
    {
    }
    /// <summary>
    /// 释放所有资源包
    /// </summary>
    public void UnloadAllPackage()
    {
        Clear();
        BundleMgr.Ins.Clear();
    }
    #region 同步接口
    //extType 为特殊资源限定后缀, 默认资源限定后缀 string.Empty
    public static string[] GetAssetExtSet<T>()
    {
        string[] ext;
        Type type = typeof(T);
        if (!AssetsTypeExtMap.TryGetValue(type, out ext))
        {
            ext = allExts;
        }
        return ext;
    }

    public static UnityEngine.Object Load(string url)
    {
        return Load<UnityEngine.Object>(url);
    }

    /// <summary>
    /// Bundles take priority, so a patched bundle asset shadows a Resources asset at the same path;
    /// when both miss, the method logs an error and returns null.
    /// </summary>
    public static T Load<T>(string url) where T : UnityEngine.Object
    {
        T asset = BundleMgr.Ins.LoadAsset<T>(url);
        if (null != asset)
        {
            return asset;
        }
        asset = UnityEngine.Resources.Load<T>(url);
        if(null != asset)
        {
            return asset;
        }
        D.LogError(string.Format("[Bundle|Res] Load Fail[{0}]", url));
        return default(T);
    }

    #endregion

    #region 异步接口
    public static void AsyncLoadWithCallback<T>(string url, System.Action<T> callback) where T : UnityEngine.Object
    {
        BundleMgr.Ins.LoadAssetAsyncWithCallback<T>(url, callback);
    }

    /// <summary>
    /// In the synchronous branch the callback still runs when the load fails, and it receives null.
    /// </summary>
    public static void LoadWithCallback<T>(bool isAsyncLoad, string url, System.Action<T> callback) where T : UnityEngine.Object
    {
        if (isAsyncLoad)
        {
            AsyncLoadWithCallback<T>(url, callback);
        }
        else
        {
            T asset = Load<T>(url);
            if (null != callback)
            {
                callback(asset);
            }
        }
    }
    #endregion

    public static void SetMinUnloadAssetsInterval(float interval)
    {
        ResourceMgr.minUnloadAssetsInterval = interval;
    }

    public static void UnloadUnusedAssets(bool blockable)
    {
        ResourceMgr.Ins._unloadUnusedAssets(blockable);
    }

    private void _unloadUnusedAssets(bool blockable)
    {
        // 1. 非阻塞的的条件是： 距离上次释放阻塞超过一定时间
        float now = UnityEngine.Time.timeSinceLevelLoad;
        // Runs when forced, when the level clock has reset below the last tick after a scene load,
        // or when enough time has passed. With an interval of 30 and a last tick of 10, a call at
        // 25 is skipped (15 < 30) and a call at 45 runs (35 >= 30).
        if (blockable == true || //强制释放
            now < ResourceMgr.lastUnloadAssetsTick || //切换场景后重置了时间
            now - ResourceMgr.lastUnloadAssetsTick >= ResourceMgr.minUnloadAssetsInterval)// 调用资源释放函数
        {
            ResourceMgr.lastUnloadAssetsTick = now;
            UnityEngine.Resources.UnloadUnusedAssets();
        }

        // 2. 阻塞状态才做
        if (blockable == true)
        {
            // A full GC runs only on forced calls, even when a forced call also performs the
            // unload.
            System.GC.Collect();
        }
    }

    #region 扩展 Helper
    public static bool SetRawImageBytes(GameObject obj, string resPath)
    {
        if (obj == null) return false;

        UGUIBytesTexture uguiBytesTex = obj.GetComponent<UGUIBytesTexture>();
        if (uguiBytesTex == null)
        {
            uguiBytesTex = obj.AddComponent<UGUIBytesTexture>();
        }
        uguiBytesTex.SetTexture(resPath);
        return true;
    }

    /// <summary>
    /// Reading MeshRenderer.material gives this renderer its own material instance, so the texture
    /// change does not affect other renderers that share the material.
    /// </summary>
    public static bool SetMeshTex2D(GameObject obj, string resPath , string defaultPath)
    {
        if (obj == null) return false;
        MeshRenderer mr = obj.GetComponent<MeshRenderer>();
        if (mr == null) return false;
        Texture2D tex2d = Load<Texture2D>(resPath);
        if (tex2d == null) return false;
        mr.material.mainTexture = tex2d;

        return true;
    }
    public static bool SetMaterial(GameObject obj, string matName)
    {
        if (obj != null)
        {
            MeshRenderer mr = obj.GetComponent<MeshRenderer>();
            if (mr != null)
            {
                Material matInstance = Load<Material>(matName);
                // Assigning sharedMaterial changes the asset used by every renderer that shares
                // it. If the load fails, null is assigned and the method still returns true.
                mr.sharedMaterial = matInstance;
                return true;
            }
        }
        return false;
    }
    public static bool SetCameraTargetTexture(GameObject obj, string resPath)
    {
        if(obj == null)
        {
            return false;
        }
        Camera ca = obj.GetComponent<Camera>();
        if(ca == null)
        {
            return false;
        }
        RenderTexture rt = Load<RenderTexture>(resPath);
        if(rt == null)
        {
            return false;
        }
        ca.targetTexture = rt;
        return true;
    }

    public static bool ClearCameraTargetTexture(GameObject obj)
    {
        if (obj == null)
        {
            return false;
        }
        Camera ca = obj.GetComponent<Camera>();
        if (ca == null)
        {
            return false;
        }
        if(null != ca.targetTexture)
        {
            // Frees the render texture's GPU memory before detaching it from the camera.
            ca.targetTexture.Release();
        }
        ca.targetTexture = null;
        return true;
    }

    public static bool SetRawImage(GameObject obj, string resPath)
    {
        if (obj == null) return false;
        UI.RawImage ri = obj.GetComponent<UI.RawImage>();
        if (ri == null) return false;
        Texture2D tex2d = Load<Texture2D>(resPath);
        if (tex2d == null) return false;
        ri.texture = tex2d;

        return true;
    }

    public static void ChangeModelAllMaterial(GameObject obj)
    {
        Material newMat = ResourceMgr.Load<Material>("Materials/ShouJi_Black_all");

        //优点，一个模型内置替换 材质
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (var render in renderers)
        {
            Type theRenderer = render.GetType();
            // Types are compared by name, so only renderers whose type name is exactly
            // SkinnedMeshRenderer or MeshRenderer are changed; other renderer types such as
            // particle renderers keep their materials.
            if (theRenderer.Name == (typeof(SkinnedMeshRenderer)).Name)
            {
                SkinnedMeshRenderer smr = (SkinnedMeshRenderer)render;
                // Assigning .material gives each renderer its own copy of the loaded material.
                smr.material = newMat;
            }
            else if (theRenderer.Name == (typeof(MeshRenderer)).Name)
            {
                MeshRenderer mdr = (MeshRenderer)render;
                mdr.material = newMat;
            }
        }
    }
    #endregion
}
