/*
 * Device and rendering helpers: screen sleep, material and texture swaps, quality levels, memory
 * size, network reachability, and Android-only calls through JNI for quitting, restarting and
 * clipboard access. ChangeMat and ChangeMatMainTexture load an asset by path through ResourceMgr,
 * then pass it to their second variants, which check for null and a Renderer before assigning.
 * Failures are reported with Log.Error and a false return, not exceptions.
 */
using UnityEngine;

/// <summary>
/// 系统相关
/// </summary>
public static class SystemUtils
{
    public static void SetNeverSleep(bool bNeverSleep)
    {
        if (bNeverSleep)
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static int GetStringLength(string text)
    {
        // A null string counts as length 0.
        if (text == null)
        {
            return 0;
        }
        return text.Length;
    }

    //改变模型材质
    public static bool ChangeMat(GameObject go, string matPath)
    {
        if (null == go)
        {
            return false;
        }

        // A path that does not load logs the path and returns false before any renderer is
        // touched.
        Material mat = ResourceMgr.Load<Material>(matPath);
        if (null == mat)
        {
            Log.Error("ChangeMat failed matPath = " + matPath);
            return false;
        }

        return ChangeMat2(go, mat);
    }

    //改变模型材质2
    public static bool ChangeMat2(GameObject go, Material mat)
    {
        if (null == go || null == mat)
        {
            Log.Error("ChangeMat2 is failed");
            return false;
        }

        // Only go's own Renderer is used, not its children's. Assigning through renderer.material
        // gives this renderer its own material instance, so other objects that share the old
        // material keep it.
        Renderer renderer = go.GetComponent<Renderer>();
        if (null == renderer)
        {
            Log.Error("ChangeMat2 is failed Renderer is null");
            return false;
        }

        //change
        renderer.material = mat;

        return true;
    }

    public static bool ChangeMatMainTexture(GameObject go, string texturePath)
    {
        if (null == go)
        {
            return false;
        }

        Texture2D texture = ResourceMgr.Load<Texture2D>(texturePath);
        if (null == texture)
        {
            Log.Error("ChangeMatMainTexture failed texturePath = " + texturePath);
            return false;
        }

        return ChangeMatMainTexture2d(go, texture);
    }

    //改变模型MainTexture
    public static bool ChangeMatMainTexture2d(GameObject go, Texture2D texture)
    {
        if (null == go || null == texture)
        {
            Log.Error("ChangeMatMainTexture is failed");
            return false;
        }

        // Same Renderer rule as ChangeMat2. The texture is set on this renderer's material
        // instance, so objects sharing the material are not changed.
        Renderer renderer = go.GetComponent<Renderer>();
        if (null == renderer)
        {
            Log.Error("ChangeMatMainTexture is failed Renderer is null");
            return false;
        }

        //change
        renderer.material.mainTexture = texture;

        return true;
    }

    /// <summary>
    /// Defaults to 1/30 s; SetMaxUpdateDeltaTime stores any value it is given without checks.
    /// </summary>
    private static float maxUpdateDeltaTime = 1f / 30.0f;

    public static float GetMaxUpdateDeltaTime()
    {
        return maxUpdateDeltaTime;
    }

    public static void SetMaxUpdateDeltaTime(float f)
    {
        maxUpdateDeltaTime = f;
    }

    /// <summary>
    /// 获取设备物理内存，如果该值小于特定值，建议自动降画质
    /// </summary>
    /// <returns></returns>
    public static bool IsLowMemory()
    {
        // systemMemorySize is in megabytes, so devices under 750 MB count as low on memory.
        return GetSystemMem() < 750;
    }
    /// <summary>
    /// 获取设备物理内存,返回 M
    /// </summary>
    /// <returns></returns>
    private static int systemMem = 0;

    public static int GetSystemMem()
    {
        // A value of 0 means not yet read, so the first call caches the size.
        if (systemMem == 0)
        {
            systemMem = SystemInfo.systemMemorySize;
        }
        return systemMem;
    }

    /// <summary>
    /// 判断网络是否ok，3g、wifi、4g都可以
    /// </summary>
    /// <returns></returns>
    public static bool IsNetworkEnable()
    {
        // Any reachability other than NotReachable counts, including carrier data.
        return !(Application.internetReachability == NetworkReachability.NotReachable);
    }
    /// <summary>
    /// 必须是wifi才返回true，3g和4g返回false
    /// </summary>
    /// <returns></returns>
    public static bool IsWifiEnable()
    {
        // ReachableViaLocalAreaNetwork covers wifi and cable, so carrier data returns false.
        bool wifiOk = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        return wifiOk;
    }

    static bool m_IsARKitCheck = false;
    static bool m_IsARKitSupported = false;

    public static bool IsARKitSupported()
    {
        return m_IsARKitSupported;
    }

    public static float GetRealtimeSinceStartup()
    {
        return Time.realtimeSinceStartup;
    }

    public static int GetQualityLevelCount()
    {
        // Valid levels for SetQualityLevel run from 0 to this count minus 1.
        return QualitySettings.names.Length;
    }

    public static int GetCurrentQualityLevel()
    {
        return QualitySettings.GetQualityLevel();
    }


    public static void SetQualityLevel(int level)
    {
        QualitySettings.SetQualityLevel(level);
    }

    /// <summary>
    /// Java class on which the clipboard helpers call static methods.
    /// </summary>
    const string JAVA_UTILS_NAME = "com.obvivo.android.Utils";
    /// <summary>
    /// Java class from which the current Android activity is read.
    /// </summary>
    const string JAVA_SDK_MGR_NAME = "com.unity3d.player.UnityPlayer";


    public static void QuitApp()
    {
        // Reads the static currentActivity field and calls its quitApp method. The using blocks
        // release both JNI references even if the call throws.
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
        {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call("quitApp");
            }
        }
    }
    //重启app（只适用与android平台）仿照上面的代码
    public static void RestartApp()
    {
        // Same steps as QuitApp but calls restartApp on the activity.
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_SDK_MGR_NAME))
        {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call("restartApp");
            }
        }
    }

    public static string GetClipBoardString()
    {
        // Returns whatever the static Java getClipboardString method returns.
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_UTILS_NAME))
        {
            return jc.CallStatic<string>("getClipboardString");
        }
    }

    public static void SetClipBoardString(string content)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(JAVA_UTILS_NAME))
        {
            // Passes content to the static Java setClipboardString method.
            jc.CallStatic("setClipboardString", content);
        }
    }

    /// <summary>
    /// Always returns false.
    /// </summary>
    public static bool Is64BitsApp()
    {
        return false;
    }

    public static string GetFullDeviceInfo()
    {
        // Builds a string like os[...] name[...] uid[...], which includes the device's unique
        // identifier.
        string deviceInfo = string.Format("os[{0}] name[{1}] uid[{2}]", SystemInfo.operatingSystem, SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier);
        return deviceInfo;
    }
}
