/*
 * Static settings hub for rendering. It writes global RenderSettings, QualitySettings, the screen
 * resolution and terrain state, and keeps screen-size values that other code reads through
 * getters. The screen size is captured once, when the class is first touched, and
 * ToggleLowResolution always scales from that captured size. SetLodBias and RevertLastBias share
 * the saved bias in _lodBias. The two factor setters only store values, so the terrain factor must
 * be set before SetTerrianOptimized runs to take effect.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
public static class RenderConfig
{
    /// <summary>
    /// This is 1/255 as a float: Color2F multiplies 0–255 channel values by it to get Unity's 0–1
    /// range.
    /// </summary>
    private const float rate = 0.003921569f;

    /// <summary>
    /// C# runs the static field initializers before this body, so the 1280×720 initial values are
    /// replaced by the real screen size on first use of the class. Later resolution changes,
    /// including those made by ToggleLowResolution, are not picked up.
    /// </summary>
    static RenderConfig()
    {
        _deviceWidth = Screen.width;
        _deviceHeight = Screen.height;
    }

    private static float _deviceWidth = 1280;
    public static float deviceWidth
    {
        get { return _deviceWidth; }
    }

    private static float _deviceHeight = 720;
    public static float deviceHeight
    {
        get { return _deviceHeight; }
    }

    private static float _terrianBasemapDistanceFactor = 1f;
    private static float _cameraFarClipDistanceFactor = 1f;
    /// <summary>
    /// Starts false, so a first ToggleLowResolution(false) does nothing.
    /// </summary>
    private static bool _lowResolution = false;

    /// <summary>
    /// Stays 0 until SetRetractedWidth or SetRetractedHeight is called; the getters treat 0 or less
    /// as unset.
    /// </summary>
    private static float retractedWidth;  // 收缩后的宽  
    private static float retractedHeight; // 收缩后的高
    private static float fullWidth = 1280;     // 展开后的宽  
    private static float fullHeight = 720;    // 展开后的高  
    private static bool isIphoneXMode;      // 是否是iPhonex 或 android模拟iphonex模式


    private static float standardWidth = 1280;     // 适配后的标准宽  
    private static float standardHeight = 720;    // 适配后的标准高  
    private static float standardAspect = 1.7777778f; // 适配后的标准宽高比
    private static float deviceAspect; // 该设备的宽高比
    /// <summary>
    /// -1 means no original bias is saved. SetLodBias stores the engine's value here before its
    /// first change, and RevertLastBias puts it back to -1.
    /// </summary>
    private static float _lodBias = -1f;

    //默认
    private const float basemapDistanceDefault = 20.0f;
    private const float heightmapPixelErrorDefault = 200.0f;
    private const float detailObjectDistanceDefault = 35.0f;

    public static Color Color2F(float r, float g, float b)
    {
        // Alpha is always 1. Example: Color2F(133, 125, 112) gives about (0.522, 0.490, 0.439).
        return new Color(r * rate, g * rate, b * rate, 1f);
    }

    public static float LimitAmbientIntensity(Color ambientColor, float ambientIntensity)
    {
        Color color = ambientColor;
        // Doubling before the check means any channel above 0.5 triggers a reduction. Example:
        // (0.8, 0.3, 0.2) doubles to (1.6, 0.6, 0.4), so the result is 1 / 1.6 = 0.625, while
        // (0.4, 0.4, 0.4) gives 1.
        color *= 2f;

        float maxComponent = Mathf.Max(color.r, color.g, color.b);
        if (maxComponent <= 1)
        {
            return 1;
        }

        return 1f / maxComponent;
    }

    /// <summary>
    /// Resets ambient light, fog and skybox to fixed values. The camera clear flag is only touched
    /// when CameraControl and its main camera exist, so calling this before the camera is set up
    /// still applies the rest.
    /// </summary>
    public static void SetDefault()
    {
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        RenderSettings.ambientIntensity = 1.2f;
        RenderSettings.ambientSkyColor = Color2F(133f, 125f, 112f);

        RenderSettings.fog = true;
        RenderSettings.fogColor = Color2F(139f, 190f, 211f);
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = 0;
        RenderSettings.fogEndDistance = 200;

        RenderSettings.skybox = ResourceMgr.Load<Material>("Skybox/Skybox_sunny");

        CameraControl cameraControl = CameraControl.Ins;
        if (null != cameraControl && null != cameraControl.mainCamera)
        {
            cameraControl.mainCamera.clearFlags = CameraClearFlags.Skybox;
        }

        LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
    }

    /// <summary>
    /// 设置开启低分辨率(>9.7寸屏设备，在1440分辨率比720画质高)
    /// </summary>
    /// <param name="lowResolution"></param>
    public static void ToggleLowResolution(bool lowResolution)
    {
        // This early exit stops repeated calls with the same value from calling
        // Screen.SetResolution again.
        if (_lowResolution == lowResolution)
        {
            return;
        }

        _lowResolution = lowResolution;

        if (_lowResolution)
        {
            int _width = 1280;
            if (_deviceWidth > _width)
            {
                // Keeps the captured aspect ratio at 1280 wide. Example: a 2560×1440 device
                // becomes 1280×round(1280×1440/2560) = 1280×720. Devices 1280 wide or less keep
                // their resolution, though the flag is still recorded.
                int _height = Mathf.RoundToInt(_width * _deviceHeight / _deviceWidth);

                Screen.SetResolution(_width, _height, Screen.fullScreen);
            }
        }
        else
        {
            // Restores the size captured in the static constructor, truncated to int.
            Screen.SetResolution((int)_deviceWidth, (int)_deviceHeight, Screen.fullScreen);
        }
    }

    //画质模式
    public static int GetCurrentQualityLevel()
    {
        return QualitySettings.GetQualityLevel();
    }

    public static void SetQualityLevel(int level)
    {
        // Returning early also skips the frame-rate update, so targetFrameRate only changes when
        // the level itself changes.
        if (level == QualitySettings.GetQualityLevel())
        {
            return;
        }

        QualitySettings.SetQualityLevel(level);

        // The new level's vSyncCount picks the frame cap: 2 gives 30, and any other value gives
        // 60.
        if (QualitySettings.vSyncCount == 2)
        {
            Application.targetFrameRate = 30;
        }
        else
        {
            Application.targetFrameRate = 60;
        }
    }

    //着色器等级  比较特殊，正常需要根据Quality来配置ShaderLod的
    public static void SetShaderMaxLod(int shaderMaxLod)
    {
        // Only forwards the value; GameManager.Ins is dereferenced, so it must exist at call time.
        GameManager.Ins.ShaderMaxLOD = shaderMaxLod;
    }
    //角色LOD 城镇地图模型精度
    public static void SetLodBias(float bias)
    {
        // Saves the engine's bias only on the first change after a revert, so repeated calls keep
        // the earliest value for RevertLastBias.
        if (_lodBias < 0)
        {
            _lodBias = QualitySettings.lodBias;
        }
        // Example: 0.2 becomes 0.5 and 12 becomes 10.
        QualitySettings.lodBias = Mathf.Clamp(bias, 0.5f, 10f);
    }
    public static void RevertLastBias()
    {
        // Restores through SetLodBias, which skips saving because _lodBias is still positive, then
        // clears it so the next SetLodBias saves afresh. The restored value is clamped like any
        // other. Nothing happens if no bias was saved.
        if (_lodBias > 0)
        {
            SetLodBias(_lodBias);
            _lodBias = -1;
        }
    }

    public static void SetTerrianBasemapDistanceFactor(float factor)
    {
        _terrianBasemapDistanceFactor = factor;
    }

    public static void SetCameraFarClipDistanceFactor(float factor)
    {
        _cameraFarClipDistanceFactor = factor;
    }

    /// <summary>
    /// 地表优化
    /// </summary>
    public static void SetTerrianOptimized()
    {
        //反射少一些
        RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
        RenderSettings.reflectionIntensity = 0;
        RenderSettings.defaultReflectionResolution = 0;
        //地形优化
        Terrain terrain = Terrain.activeTerrain;
        if (null != terrain)
        {
            // Negative factors clamp to 0. Example: factor 1.5 gives 20 × 1.5 = 30. The heightmap
            // error and detail distance use fixed defaults whatever the factor.
            terrain.basemapDistance = Mathf.Max(basemapDistanceDefault * _terrianBasemapDistanceFactor, 0);
            terrain.heightmapPixelError = heightmapPixelErrorDefault;
            terrain.detailObjectDistance = detailObjectDistanceDefault;
            terrain.castShadows = false;
            terrain.reflectionProbeUsage = ReflectionProbeUsage.Off;
            terrain.materialType = Terrain.MaterialType.Custom;
            terrain.materialTemplate = ResourceMgr.Load<Material>("Materials/Terrain/TerrianDiffuse");
            // When the terrain has no TerrainCollider, the null check skips this step; when it has
            // one, the terrain loses collision.
            Collider collider = terrain.GetComponent<TerrainCollider>();
            if (null != collider)
            {
                collider.enabled = false;
            }
        }

        // 初始化时，LODGroup中，关闭ParticleSystemRenders的Culling，防止出现删除错误
        UnityEngine.SceneManagement.Scene scene = SceneManager.GetActiveScene();
        // GetComponentsInChildren without an argument skips inactive objects, so their LOD groups
        // are not touched.
        GameObject[] objs = scene.GetRootGameObjects();
        foreach (var obj in objs)
        {
            LODGroup[] lodGroups = obj.GetComponentsInChildren<LODGroup>();
            foreach (var group in lodGroups)
            {
                LOD[] lods = group.GetLODs();
                if (lods != null && lods.Length > 0)
                {
                    Renderer[] renders = lods[0].renderers;

                    if (renders != null && renders.Length > 0)
                    {
                        // Only the first renderer of the first LOD level decides whether a group
                        // counts as particle-based. Groups whose first level is empty are left
                        // alone.
                        if (renders[0] is ParticleSystemRenderer || renders[0] is ParticleRenderer)
                        {
                            group.RecalculateBounds();
                        }
                    }
                }
            }

        }
    }

    public static string GetDeviceModel()
    {
        return SystemInfo.deviceModel;
    }

    public static string GetOSName()
    {
        return SystemInfo.operatingSystem;
    }

    public static bool IsIOSDevice()
    {
        return false;
    }

    public static bool IsAndroidDevice()
    {
        return true;
    }

    public static bool IsARKitSupported()
    {
        return SystemUtils.IsARKitSupported();
    }

    public static bool IsEditor()
    {
        return Application.isEditor;
    }

    public static bool IsLowMemory()
    {
        return SystemUtils.IsLowMemory();
    }

    public static int GetSystemMemory()
    {
        return SystemUtils.GetSystemMem();
    }

    public static bool IsRunning()
    {
        return true;
    }
    public static bool IsIphoneXMode { get { return isIphoneXMode; } }
    public static void SetIphoneXMode(bool flag)
    {
        isIphoneXMode = flag;
    }

    public static float StandardAspect { get { return standardAspect; } }
    public static float StandardWidth { get { return standardWidth; } }
    public static float StandardHeight { get { return standardHeight; } }

    public static float DeviceAspect
    {
        get
        {
            // 0 means not yet computed. The ratio is read from Screen on first access and cached,
            // so it does not follow later resolution changes. Example: 1920×1080 gives 1.7778.
            if (deviceAspect != 0)
            {
                return deviceAspect;
            }
            deviceAspect = Screen.width / (float)Screen.height;
            return deviceAspect;
        }
    }
    /// <summary>
    /// 界面会收缩的白板(适配后) 
    /// </summary>
    public static float RetractedWidth
    {
        get
        {
            // Returns the full size until a positive retracted size has been set; setting 0 or
            // less falls back to the full size again.
            if (retractedWidth <= 0)
            {
                return fullWidth;
            }
            return retractedWidth;
        }
    }
    /// <summary>
    /// 界面会收缩的白板(适配后) 
    /// </summary>
    public static float RetractedHeight
    {
        get
        {
            if (retractedHeight <= 0)
            {
                return fullHeight;
            }
            return retractedHeight;
        }
    }
    public static float FullWidth { get { return fullWidth; } }
    public static float FullHeight { get { return fullHeight; } }
    public static float cameraFarClipDistanceFactor
    {
        get
        {
            return _cameraFarClipDistanceFactor;
        }
    }
    public static void SetRetractedWidth(float value)
    {
        retractedWidth = value;
    }
    public static void SetRetractedHeight(float value)
    {
        retractedHeight = value;
    }
    public static float GetFullWidth()
    {
        return fullWidth;
    }
    public static float GetFullHeight()
    {
        return fullHeight;
    }
}
