/*
 * Runs the game's boot and relogin flow from a single component that persists across scenes. Start
 * binds event listeners and launches InitializingProcess, which checks the runtime environment
 * and, in release builds, repairs the local patch chain, loads startup bundles and hands off to
 * version checking through events. Listeners only set nextState, and Update acts on it the next
 * frame. LoadVFSLuaLoginSceneAndInitOtherLogicSystem brings up VFS, Lua and the first scene and
 * ends in GPS_GAME, where Update drives Lua and network callbacks every frame. A relogin runs
 * UnloadGame and restarts InitializingProcess. Scene switching, notice downloads for Lua and an
 * optional FPS overlay live here too.
 */
using LinqTools;
using LuaInterface;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ConfigAsset;
using EntityCom;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using DG.Tweening;


public class GameManager : MonoBehaviourX
{
    static GameManager instance = null;

    /// <summary>
    /// Holds the instantiated UnloadGameMask prefab while it is shown; showUnloadGameMask removes
    /// any previous one first, so at most one exists at a time.
    /// </summary>
    GameObject unloadGameScreenMask = null;

    //  是否启动失败
    bool launchFailed;

    //  流程控制
    GameProcedureState currentState = GameProcedureState.GPS_NONE;
    /// <summary>
    /// Event handlers and coroutines only write nextState; Update copies it into currentState at
    /// the start of each frame and acts on it, so a transition requested mid-frame takes effect on
    /// the next Update.
    /// </summary>
    GameProcedureState nextState = GameProcedureState.GPS_NONE;

    //  是否进入第一个场景(LuaPernets)
    bool firstSceneChanged = false;

    //  上一次EnterScene的Id
    int nextSceneId = -1;

    //  是否需要清空地图对象～
    bool shouldClearMapAllObject = false;


    Canvas debugCanvas;
    Text textFPS;

    public bool debugOutputPoseLog = false;
    public bool debugOutputNetworkLog = false;
    public string networkLogFilter = string.Empty;
    public bool debugOutputNaviLog = false;
    public bool debugLoadLog = false;
    public bool drawMapServerGrids = false;
    public bool drawMapLogicGrids = false;
    public bool drawMapPKGrids = false;

    [SerializeField]
    bool debugForceLowMemory = false;
    [SerializeField]
    bool _iPhoneXSimulation = false;

    public bool debugUIShowFps = false;
    public bool debugUIDebugInfo = false;
    /// <summary>
    /// Result of the environment check in InitializingProcess; any value other than
    /// RuntimeEnvResultCode.OK stops booting before any bundle is loaded.
    /// </summary>
    private int runtimeEnvCheckResult;

    NetworkStatics debugLastNetworkStatics = new NetworkStatics();
    NetworkStatics debugNetworkStaticsRecord = new NetworkStatics();

    public static GameManager Ins
    {
        get
        {
            return instance;
        }
    }
    /// <summary>
    /// Cleared at the start of InitializingProcess and read after file release in release builds;
    /// if something sets it to true by then, booting stops before the version check.
    /// </summary>
    public bool LaunchFailed
    {
        set
        {
            launchFailed = value;
        }
        get
        {
            return launchFailed;
        }
    }

    public bool DebugForceLowMemory
    {
        set
        {
            if (value != debugForceLowMemory)
            {
                debugForceLowMemory = value;
            }
        }
        get
        {
            return debugForceLowMemory;
        }
    }

    public bool iPhoneXSimulation
    {
        set
        {
            if (value != _iPhoneXSimulation)
            {
                _iPhoneXSimulation = value;
            }
        }
        get
        {
            return _iPhoneXSimulation;
        }
    }

    /// <summary>
    /// Reads and writes Unity's global shader LOD cap directly; this class keeps no copy of the
    /// value.
    /// </summary>
    public int ShaderMaxLOD
    {
        set
        {
            Shader.globalMaximumLOD = value;
        }
        get
        {
            return Shader.globalMaximumLOD;
        }
    }

    private void Start()
    {
        Debug.LogFormat("系统环境[{0}]", SystemUtils.Is64BitsApp() ? "64位" : "32位");

        // Gives the FPS counter a start time so the first measured interval is not counted from
        // zero.
        fpsLastTime = Time.realtimeSinceStartup;

        //  先保证他能用～
        BetterStreamingAssets.Initialize();

        //  在游戏主流程之前初始化
        InitOnlyOnceBeforeStartMainLogic();
        // Events are bound before the boot coroutine starts, so listeners such as
        // EnterVersionUpdateCheck already exist when it fires them.
        StartCoroutine(InitializingProcess());
    }

    public GameObject ActorCamera;
    public GameObject CardCamera;
    public GameObject UICamera;
    public GameObject HeadTagCamera;
    public GameObject EnvCamera;

    public void SetActorCameraVisble(bool val)
    {
        if (null != ActorCamera)
        {
            ActorCamera.SetActive(val);
        }
    }

    public void SetCardCameraVisble(bool val)
    {
        if (null != CardCamera)
        {
            CardCamera.SetActive(val);
        }
    }

    void Awake()
    {
        instance = this;

        // Cameras are found by child name under this object; a missing actor, card or environment
        // camera is only logged, and the Set*Visble methods skip a null camera.
        ActorCamera = GameObjectHelper.FindChildByName(this.gameObject, "ActorCamera");
        CardCamera = GameObjectHelper.FindChildByName(this.gameObject, "CardCamera");
        UICamera = GameObjectHelper.FindChildByName(this.gameObject, "UICamera");
        HeadTagCamera = GameObjectHelper.FindChildByName(this.gameObject, "HeadTagCamera");
        EnvCamera = GameObjectHelper.FindChildByName(this.gameObject, "EnvCamera");

        if (null == ActorCamera)
        {
            Log.Error("无法找到ActorCamera");
        }
        if (null == CardCamera)
        {
            Log.Error("无法找到CardCamera");
        }
        if (null == EnvCamera)
        {
            Log.Error("无法找到EnvCamera");
        }

        if (null != HeadTagCamera)
        {
            HeadTagCamera.SetActive(true);
        }

        SystemUtils.SetNeverSleep(true);
        DirDefine.InitDirDefine();
        // Kept across scene loads, which DoChangeScene relies on because it swaps the active scene
        // through an empty one; the loading mask is parented here and survives with it.
        DontDestroyOnLoad(gameObject);

        unloadGameScreenMask = null;

        // The developer info canvas is optional; without it, or without its Canvas component,
        // debugCanvas or textFPS stays null and UpdateDebugInfo only counts nothing and toggles
        // nothing.
        Transform tf = transform.Find("_DEV_INFO_CANVAS");
        if (null == tf) return;
        debugCanvas = tf.GetComponent<Canvas>();
        if (null == debugCanvas) return;

        Transform fpsTf = tf.Find("TextFPS");
        if (null != fpsTf)
            textFPS = fpsTf.GetComponent<Text>();
    }

    //  在游戏加载之前必须加载，且只能加载一次～
    void InitOnlyOnceBeforeStartMainLogic()
    {
        //绑定事件。。
        BindEvents();
    }

    /// <summary>
    /// Applies one link of the patch chain. The descriptor bundle is named after the source version
    /// in the patch directory, and its first PatchDesc must name that same source version; then its
    /// destination version is reported and the patch joins patchRoute. Returns false for a missing
    /// file, a failed load, no descriptor, a mismatched source or a failed ApplyPatch; destVersion
    /// is only filled when the source matches.
    /// </summary>
    bool checkSingleVersionPatchFiles(VersionData srcVersion, BundlePatchRoute patchRoute, out VersionData destVersion)
    {
        destVersion = new VersionData();
        string patchBundlePath = Path.Combine(DirDefine.DOCUMENT_PATCH_DIR, srcVersion.ToString());

        FileInfo fileInfo = new FileInfo(patchBundlePath);
        if (!fileInfo.Exists)
        {
            //no patch files
            return false;
        }
        AssetBundle patchBundle = AssetBundle.LoadFromFile(patchBundlePath);
        if (null == patchBundle)
        {
            Debug.LogErrorFormat("patch desc bundle files Load Fail [{0}]", patchBundlePath);
            return false;
        }
        PatchDesc[] ret = patchBundle.LoadAllAssets<PatchDesc>();
        if (null == ret || 0 == ret.Length)
        {
            Debug.LogErrorFormat("patch desc bundle BAD asset", patchBundlePath);
            patchBundle.Unload(true);
            return false;
        }
        PatchDesc desc = ret[0];
        // Unload(false) frees the bundle but keeps the loaded descriptor usable; it is released
        // with Resources.UnloadAsset once read.
        patchBundle.Unload(false);

        bool patchResult = true;
        VersionData checkVersion = new VersionData(desc.sourceVersion);
        if (!checkVersion.Equals(srcVersion))
        {
            Debug.LogErrorFormat("patch desc BAD Src Version. Patch[{0}] Wanted[{1}]", checkVersion.ToString(), srcVersion.ToString());
            patchResult = false;
        }
        else
        {
            destVersion = new VersionData(desc.destVersion);
            if (!patchRoute.ApplyPatch(desc))
            {
                patchResult = false;
            }
        }

        Resources.UnloadAsset(desc);
        return patchResult;
    }

    /// <summary>
    /// Walks patches from the binary version until the local version is reached. Example: binary A,
    /// local C, patch A gives B and patch B gives C, so the loop stops at C and returns true. If
    /// patch B is missing, it returns false with destVersion B, the furthest version reached.
    /// </summary>
    bool checkPatchValid(out VersionData destVersion, out BundlePatchRoute bundlePatchRoute)
    {
        destVersion = new VersionData();
        bundlePatchRoute = new BundlePatchRoute();
        // When the local version is not newer than the binary, no patches apply and the route
        // stays empty.
        bool shouldCheckPatch = GlobeVar.localVersion.Great(GlobeVar.binaryVersion);

        if (!shouldCheckPatch)
        {
            //B/R not patched. just skip
            destVersion.SetValue(GlobeVar.localVersion);
            return true;
        }

        bool patchValid = false;

        VersionData currentSrcVersion = new VersionData();
        currentSrcVersion.SetValue(GlobeVar.binaryVersion);
        VersionData tmpVersion;
        while (checkSingleVersionPatchFiles(currentSrcVersion, bundlePatchRoute, out tmpVersion))
        {
            currentSrcVersion.SetValue(tmpVersion);
            destVersion.SetValue(tmpVersion);
            if (GlobeVar.localVersion.Equals(currentSrcVersion))
            {
                patchValid = true;
                break;
            }
        }
        return patchValid;
    }

    /// <summary>
    /// Release-only boot step: repairs the recorded local version when the patch chain is broken,
    /// loads the startup bundles through the resulting patch route and waits for them, shows the
    /// progress bar, then preloads frequently used assets.
    /// </summary>
    IEnumerator initAssetBundle()
    {
        System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();

        {
            stopWatch.Start();
            VersionData retDestVersionData;
            BundlePatchRoute bundlePatchRoute;
            if (!checkPatchValid(out retDestVersionData, out bundlePatchRoute))
            {
                Debug.LogWarningFormat("[Boot] Invalid Patch for [{0}] Valid Ver[{1}]",
                    GlobeVar.localVersion.ToString(), retDestVersionData.ToString());
                // Recovery from a broken chain: keep the furthest version reached if it is newer
                // than the binary, otherwise fall back to the binary version and delete the patch
                // record and files; the chosen version is then written back.
                if (retDestVersionData.Great(GlobeVar.binaryVersion))
                {
                    GlobeVar.localVersion.SetValue(retDestVersionData);
                }
                else
                {
                    GlobeVar.localVersion.SetValue(GlobeVar.binaryVersion);
                    PatchAssist.ClearLocalVersionRecordAndPatchFiles();
                }
                VFSRuntimeMap.WriteLocalVersionData(GlobeVar.localVersion);
            }

            stopWatch.Stop();
            Debug.LogWarningFormat("[Boot] checkPatchValid [{0}] ms", stopWatch.ElapsedMilliseconds);

            //load bundles which must be load at startup
            stopWatch.Reset();
            stopWatch.Start();
            BundleMgr.Ins.LoadStartupExclusiveBundles(bundlePatchRoute);

            // Polled once per frame until the bundle manager reports the startup bundles ready.
            while (!BundleMgr.Ins.IsStartupBundleReady)
            {
                yield return new WaitForEndOfFrame();
            }

            stopWatch.Stop();
            Debug.LogWarningFormat("[Boot] LoadStartUpBundles[{0}] ms", stopWatch.ElapsedMilliseconds);
            GameStartProgressBar.Show();

            Eventer.Fire("GameStartProgressValue", 0.1f);
            yield return new WaitForEndOfFrame();

            // Reset is needed here because Start after Stop goes on from the time already counted.
            stopWatch.Reset();
            stopWatch.Start();
            ThreadPriority defaultPriority = Application.backgroundLoadingPriority;
            // The priority is raised only around the preload and restored right after, so later
            // background loads keep the previous priority.
            Application.backgroundLoadingPriority = ThreadPriority.High;

            BundleMgr.Ins.PreloadHotAssets();

            Application.backgroundLoadingPriority = defaultPriority;
            stopWatch.Stop();
            Debug.LogWarningFormat("[Boot] Preload Assets [{0}] ms", stopWatch.ElapsedMilliseconds);
        }
    }

    //显示加载画面
    public void showUnloadGameMask()
    {
        removeUnloadGameScreenMask();
        // Loaded from Resources, not from bundles, so it can be shown while bundles are unloaded
        // during relogin; a missing prefab just means no mask.
        GameObject go = Resources.Load<GameObject>("UnloadGameMask");
        if (null != go)
        {
            unloadGameScreenMask = UnityEngine.GameObject.Instantiate(go, this.transform) as GameObject;
        }
    }

    public void removeUnloadGameScreenMask()
    {
        if (null != unloadGameScreenMask)
        {
            GameObject.Destroy(unloadGameScreenMask);
            unloadGameScreenMask = null;
        }
    }

    /// <summary>
    /// Boot entry, run from Start and again on every relogin. A failed environment check fires
    /// GameLaunchFailed with the result code and stops. Release builds load bundles, release
    /// packaged files if needed and fire EnterVersionUpdateCheck; debug builds skip all of that and
    /// start the loader directly.
    /// </summary>
    IEnumerator InitializingProcess()
    {
        LaunchFailed = false;

        runtimeEnvCheckResult = VfsHelper.InitBinaryPackageParamAndCheckGameRuntimeEnv();
        Eventer.Fire("BinaryPackageParamInitized");

        //正式版本一个通用环境检查，强制更新
        if (RuntimeEnvResultCode.OK != runtimeEnvCheckResult)
        {
            SDKSender.SendSDKCommand("EventPoint", "GAME_VER_FAIL");
            Eventer.Fire(GameEvent.GameLaunchFailed, runtimeEnvCheckResult);
            yield break;
        }

        if (BuildSetting.ReleaseMode)
        {
            //首先加载一些游戏环境不可缺少的包～
            yield return initAssetBundle();

            yield return new WaitForEndOfFrame();

            removeUnloadGameScreenMask();

            Eventer.Fire("GameStartProgressValue", 0.2f);
            yield return new WaitForEndOfFrame();

            //先把APK内文件拷贝到存储设备
            if (VfsHelper.ShouldResetPatchAndVFS())
            {
                // Releasing packaged files happens after bundles are loaded, and only when
                // VfsHelper reports the patch and VFS state needs a reset.
                yield return ReleaseFileProcedure.ReleaseFile();
            }

            if (true == LaunchFailed)
            {
                yield break;
            }

            // The next step runs in the EnterVersionUpdateCheck listener bound in BindEvents,
            // which either starts patching or loads immediately.
            Eventer.Fire("GameStartProgressValue", 0.4f);
            yield return new WaitForEndOfFrame();

            //进入版本更新流程
            Eventer.Fire("EnterVersionUpdateCheck");
        }
        else
        {
            Debug.LogWarning("调试运行模式。不拉取远程配置、不使用VFS载入Lua、不读取AB");
            {   //工程目录切割标示
                // Marks the project path in the log with rich-text colour: a /master/ path gets
                // master in blue, otherwise the branchs/<name> segment, up to the next slash, is
                // shown in yellow.
                string rootDirPathString = Application.dataPath;
                if (rootDirPathString.Contains("/master/"))
                {
                    rootDirPathString = rootDirPathString.Replace("master", "<color=blue>master</color>");
                }
                else
                {
                    string keyPath = "branchs/";
                    int keyPathLen = rootDirPathString.IndexOf(keyPath) + keyPath.Length;
                    int strLen = rootDirPathString.IndexOf("/", keyPathLen);
                    string branch = rootDirPathString.Substring(keyPathLen, strLen - keyPathLen);
                    string branchString = keyPath + branch;
                    rootDirPathString = rootDirPathString.Replace(branchString, "<color=yellow>" + branchString + "</color>");
                }
                Debug.LogWarningFormat("当前目录[{0}]", rootDirPathString);
            }
            //临时置为当前配置版本
            GlobeVar.localVersion.SetValue(GlobeVar.binaryVersion);
            showUnloadGameMask();
            yield return new WaitForEndOfFrame();
            //不载入VFS、加载登陆场景及初始化逻辑系统直接进入游戏。
            StartCoroutine(LoadVFSLuaLoginSceneAndInitOtherLogicSystem());
            // The loader coroutine ends by setting nextState to GPS_GAME, and Update leaves that
            // state in place, so this loop finishes and the mask is removed.
            while (nextState != GameProcedureState.GPS_GAME)
                yield return new WaitForEndOfFrame();

            removeUnloadGameScreenMask();

        }
    }

    void _EnterAutoPatch()
    {
        Eventer.Fire("EnterVersionCheck");
    }

    //用于内部商店等特殊渠道的公告信息
    public void GetNoticeInfo(string rawUrl, string eventname, int requestTimeout)
    {
        // An empty or null URL falls back to the configured notice server address.
        if (string.IsNullOrEmpty(rawUrl)) rawUrl = GlobeVar.noticeServerUrl;

        DownloadManager.Ins.Download(rawUrl, delegate (string error, string url, UnityWebRequest www)
        {
            // retNumber stays 0 only while each check passes; transport errors, non-200 replies,
            // unparsable JSON and exceptions set -1, otherwise it takes the server's result code.
            // Example: a 404 reply gives -1 with a BAD HTTP RSP CODE message.
            int retNumber = 0;
            string errorMessage = string.Empty;
            NoticeJsonResult json = null;

            if (!string.IsNullOrEmpty(error))
            {
                errorMessage = string.Format("GetNoticeInfo: WebRequest Error[{0}] URL[{1}]", error, rawUrl);
                retNumber = -1;
            }
            if (0 == retNumber && www.responseCode != 200)
            {
                errorMessage = string.Format("GetNoticeInfo BAD HTTP RSP CODE[{0}] URL[{1}]", www.responseCode, rawUrl);
                retNumber = -1;
            }

            if (0 == retNumber)
            {
                try
                {
                    json = JsonUtility.FromJson<NoticeJsonResult>(www.downloadHandler.text);
                    if (null == json)
                    {
                        errorMessage = string.Format("GetNoticeInfo BAD JSON: Text[{0}] URL[{1}]", www.downloadHandler.text, rawUrl);
                        retNumber = -1;
                    }
                    else
                    {
                        retNumber = json.result;
                        if (0 == json.result)
                        {
                            errorMessage = "Success";
                        }
                        else
                        {
                            errorMessage = string.Format("GetNoticeInfo Server Return Error: Ret[{0}] Error[{1}] URL[{2}]"
                                , json.result, json.error, rawUrl);
                        }
                    }
                }
                catch (Exception exp)
                {
                    UnityEngine.Debug.LogError(errorMessage);
                    errorMessage = string.Format("GetNoticeInfo: Exception[{0}] URL[{1}]", exp, rawUrl);
                    retNumber = -1;
                }
            }

            if (0 != retNumber)
            {
                UnityEngine.Debug.LogError(errorMessage);
            }
            // When no JSON object was parsed, a substitute carries the code and message, so the
            // Lua event always receives a table with result and error.
            if (null == json)
            {
                json = new NoticeJsonResult();
                json.result = retNumber;
                json.error = errorMessage;
            }

            LuaTable table = json.MakeTable();
            LuaFunSet.FireEvent(eventname, table);
            // The table is disposed right after the event is fired, so Lua handlers must use it
            // during the call.
            table.Dispose();

        },
        false, requestTimeout);
    }

    private void BindEvents()
    {
        // Existing listeners are cleared first, so binding again cannot register duplicate
        // handlers.
        scope.ClearEvent();
        scope.Listen("SwitchToAutoPatchProcedure", delegate (object[] args) {
            nextState = GameProcedureState.GPS_AUTO_PATCH;
            GameLog.Procedure("GameManager: Prepare switch to autoPatch procedure...");
        });

        scope.Listen("VersionUpdateFinished", delegate (object[] args) {
            int ret = 0;
            // With no argument the result counts as 0, which is treated as success.
            if (null != args && args.Length > 0)
                ret = (int)args[0];

            if (0 == ret)
            {
                SDKSender.SendSDKCommand("EventPoint", "GAME_VER_OK");
                nextState = GameProcedureState.GPS_UPDATE_FINISH;
                GameLog.Procedure("GameManager: Prepare switch to game procedure...");
            }
            else
            {
                Eventer.Fire("ClearGameStartProgressBar");
                showUnloadGameMask();
                nextState = GameProcedureState.GPS_RELOGIN;
                GameLog.Procedure("GameManager: Prepare switch to relogin procedure...");
            }
        });

        scope.Listen("EnterVersionUpdateCheck", delegate (object[] args) {
            if (BuildSetting.FirstRunCheckVersionUpdate)
            {
                // Both states become GPS_AUTO_PATCH, which has no case in Update, so the state
                // machine idles until VersionUpdateFinished sets the next state.
                currentState = GameProcedureState.GPS_AUTO_PATCH;
                nextState = GameProcedureState.GPS_AUTO_PATCH;
                _EnterAutoPatch();
            }
            else
            {
                GameLog.Procedure("GameManager: Not FirstRunCheckVersionUpdate, start immediate...");
                StartCoroutine(LoadVFSLuaLoginSceneAndInitOtherLogicSystem());
            }
        });

        scope.Listen("GameReload", delegate (object[] args) {
            //  断开服务器
            TcpManager.Ins.DisconnectAndRelogin("GameReload");

            //  显示加载画面
            showUnloadGameMask();
            //  重走游戏流程
            nextState = GameProcedureState.GPS_RELOGIN;
            GameLog.Procedure("GameManager: Prepare switch to relogin procedure...");
        });

        // HttpHelper.GetNoticeInfo(url, timeout, eventname) from Lua.
        scope.Listen("GetNoticeInfo", delegate (object[] args) {
            GetNoticeInfo((string)args[0], (string)args[2], (int)args[1]);
        });

        scope.Listen("ShowGameManagerDebugInfo", delegate (object[] args) {
            debugUIDebugInfo = true;
            debugUIShowFps = true;
        });

        scope.Listen("HideGameManagerDebugInfo", delegate (object[] args) {
            debugUIDebugInfo = false;
            debugUIShowFps = false;
        });

    }

    public uint CurrentFps
    {
        get
        {
            return fps;
        }
    }

    //在游戏陷入中心城，进入房间的场景切换后执行清理
    public void ClearMapAllObject()
    {
        FxManager.Ins.Clear();
        AudioManager.Ins.ResetAudio();
    }

    /// <summary>
    /// The clear itself runs in a later GPS_GAME Update, after IncomingProtosCallback for that
    /// frame.
    /// </summary>
    public void SetShouldClearMapAllObject()
    {
        TcpManager.Ins.DelayLaterProtoCallback();
        //  下一个update再清理(保留Server发的构建场景对象的消息了～)
        shouldClearMapAllObject = true;
    }
    
    //场景开始切换。。
    public void WillChangeScene(int newSceneId)
    {
        // Both the C# and the Lua side are told before the clear is flagged and the new scene id
        // is stored.
        Eventer.Fire("WillChangeScene");
        LuaFunSet.FireEvent("WillChangeScene");
        SetShouldClearMapAllObject();
        nextSceneId = newSceneId;
    }

    void Update()
    {
        // GPS_UPDATE_FINISH and GPS_RELOGIN are one-shot states that reset nextState to GPS_NONE,
        // while GPS_GAME stays and repeats every frame.
        currentState = nextState;

        switch (currentState)
        {
            case GameProcedureState.GPS_UPDATE_FINISH:
                {
                    StartCoroutine(LoadVFSLuaLoginSceneAndInitOtherLogicSystem());
                    nextState = GameProcedureState.GPS_NONE;
                }
                break;

            case GameProcedureState.GPS_RELOGIN:
                {
                    // Everything loaded is torn down before booting again, so InitializingProcess
                    // starts from an empty state.
                    UnloadGame();

                    nextState = GameProcedureState.GPS_NONE;
                    StartCoroutine(InitializingProcess());
                }
                break;

            case GameProcedureState.GPS_GAME:
                {
                    //lua逻辑代码更新
                    LuaManager.Ins.UpdateLua();

                    // Incoming network messages are handled after Lua's update and before the
                    // pending map clear.
                    TcpManager.Ins.IncomingProtosCallback();

                    if (shouldClearMapAllObject)
                    {
                        ClearMapAllObject();
                        shouldClearMapAllObject = false;
                    }

                    // A positive id set by WillChangeScene is consumed here by resetting it to -1.
                    if (nextSceneId > 0)
                    {
                        //切换场景的部分～
                        nextSceneId = -1;
                    }
                }
                break;
        }
        // Debug overlay and debug keys update in every state, including during boot.
        UpdateDebugInfo();
        DebugKeyControl.Update();
    }

    //  停服更新结束，加载VFS～
    IEnumerator LoadVFSLuaLoginSceneAndInitOtherLogicSystem()
    {
        // Only release builds load VFS packages; Lua is started only after that, then Lua tables
        // are preloaded, the first scene is requested and the state becomes GPS_GAME.
        if (BuildSetting.ReleaseMode)
        {
            //载入有效的VFS资源。传入有效的vfs描述表～
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            ZBSingleton<VFSManager>.Ins.LoadAllPackage();
            sw.Stop();
            Debug.LogWarningFormat("[boot]LD_VFS[{0}]", sw.ElapsedMilliseconds);
            sw.Reset();
        }

        Eventer.Fire("GameStartProgressValue", 0.6f);
        yield return new WaitForEndOfFrame();

        //只有在确保vfs可用之后，才能启动Lua～
        LuaManager.Ins.Init();
        LuaManager.Ins.StartLua();

        Eventer.Fire("GameStartProgressValue", 0.75f);
        yield return new WaitForEndOfFrame();

        LuaFunSet.Init();

        //预加载部分lua模块
        LuaFunSet.PreloadLuaTables();

        Eventer.Fire("GameStartProgressValue", 0.8f);
        yield return new WaitForEndOfFrame();

        // Matched by the removal in UnloadGame, so a relogin cycle does not stack handlers.
        SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
        firstSceneChanged = false;
        LuaFunSet.CallLoadInitScene();
        SetupHelper.Init();
        ChatDirtyWords.Init();

        Eventer.Fire("StartGameLogic");
        Eventer.Fire("ClearGameStartProgressBar");

        // Read by Update from the next frame, and also ends the wait loop in the debug branch of
        // InitializingProcess.
        nextState = GameProcedureState.GPS_GAME;
    }


    private void SceneManager_activeSceneChanged(Scene formerScene, Scene currentScene)
    {
        if (!firstSceneChanged)
        {
            firstSceneChanged = true;
        }
    }

    void UnloadGame()
    {
        // Shutdown is announced to C# and Lua before actors, cards, scenes, UI, pools and packages
        // are released.
        Eventer.Fire("GameShutdown");
        LuaFunSet.FireEvent("GameShutdown");

        //移除角色
        //移除关卡
        //移除UI
        ActorManager.Ins.Clear();
        HandCardsManager.ins.RemoveAllCard(false, 0, 0, 0);
        CmdBattleCard.ClearCardSystem();


        


        ShutdownAssist.UnloadAllScene();
        ShutdownAssist.UnloadAllUI();

        SpawnPoolManager.Ins.Clear();

        //移除VFS
        ZBSingleton<VFSManager>.Ins.UnloadAllPackage();
        ZBSingleton<ResourceMgr>.Ins.UnloadAllPackage();

        SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
        debugLastNetworkStatics = new NetworkStatics();

        // Frame counters are zeroed so the overlay starts a fresh measurement after the next boot.
        fpsLastTime = 0;
        fps = 0;
        fpsCount = 0;
    }

    /// <summary>
    /// Whether the overlay was on last frame; UpdateDebugInfo returns at once while both this and
    /// the current request are off.
    /// </summary>
    bool lastDebugShow = false;
    void UpdateDebugInfo()
    {
        bool anyDebugShow = debugUIDebugInfo || debugUIShowFps;
        if (!lastDebugShow && !anyDebugShow) return;

        // On a switch the counters restart and the canvas and FPS text are shown or hidden to
        // match the new request.
        if (lastDebugShow != anyDebugShow)
        {
            lastDebugShow = anyDebugShow;
            fpsLastTime = Time.realtimeSinceStartup;
            fps = 0;
            fpsCount = 0;

            if (null != debugCanvas)
            {
                debugCanvas.gameObject.SetActive(anyDebugShow);
            }
            if (null != textFPS)
            {
                textFPS.gameObject.SetActive(debugUIShowFps);
            }
        }

        if (null != textFPS && debugUIShowFps)
        {
            ++fpsCount;
            float now = Time.realtimeSinceStartup;
            if (now > fpsLastTime + 1.0)
            {
                // Frames divided by elapsed seconds, truncated by the uint cast. Example: 75
                // frames over 1.25 seconds gives 60.
                fps = (uint)(fpsCount / (now - fpsLastTime));
                fpsCount = 0;
                fpsLastTime = now;
                textFPS.text = fps.ToString();
            }
        }
    }

    public void ChangeScene(string sceneName, string tag)
    {
        StartCoroutine(DoChangeScene(sceneName, tag));
    }

    /// <summary>
    /// Loads the empty scene first, so the old scene is gone before the target loads. The target's
    /// bundle must load before the scene; if it fails, the player is disconnected and sent to
    /// relogin with reason LSB_ plus the scene name, and no finish event fires.
    /// </summary>
    IEnumerator DoChangeScene(string sceneName, string tag)
    {
        AsyncOperation op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("empty");
        while (!op.isDone)
        {
            yield return null;
        }

        if(sceneName != "empty")
        {
            if(BundleMgr.Ins.LoadSceneBundle(sceneName))
            {
                op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
                while (!op.isDone)
                {
                    yield return null;
                }
            }
            else
            {
                TcpManager.Ins.DisconnectAndRelogin(string.Format("LSB_{0}", sceneName));
                yield break;
            }
        }

        // Fired once the target is loaded, or right after the empty scene when that was the
        // target.
        LuaFunSet.FireEvent("LoadSceneFinish", tag);
    }

    /// <summary>
    /// FPS state shared by UpdateDebugInfo, CurrentFps and UnloadGame, which zeroes it.
    /// </summary>
    uint fps = 0;
    double fpsLastTime = 0;
    uint fpsCount = 0;
}
