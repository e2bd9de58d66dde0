/*
 * Shows the startup patch screen by reacting to GameEvents from the patch flow. The panel prefab
 * is loaded when a version check starts and destroyed when it ends. In between, each handler
 * updates the hint text, the file progress bar or the mobile-data confirmation dialog, and most
 * handlers do nothing until the panel is loaded. Download progress is mapped into the 0.4 to 0.9
 * part of the overall start progress. A launch failure separately switches on an OnGUI screen with
 * a repair button that deletes released files and fires GameReload.
 */
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;

public class AutoPatchUI : MonoBehaviourX
{
    /// <summary>
    /// Resource path used both to check that the prefab loads and to instantiate it under the UI
    /// root.
    /// </summary>
    const string AUTOPATCH_UI_FILEPATH = "UILayout/Common/PanelAutoPatch";

    GameObject             UIObject;
    Text                   FileProgressPrecent;
    Image                  FileProgressBar;
    Text                   FileProgressName;
    /// <summary>
    /// Name of the file now downloading, as sent with StartDownloadingFile. Progress events for
    /// other names are ignored, and the name is cleared when a file finishes.
    /// </summary>
    string                 CurrentDownloadFile;
    long                   CurrentDownloadFileSize;

    GameObject              ProgressMain;
    GameObject              InstallNewBinaryBtn;
    GameObject              UpdateQuaryDialog;
    Text                    Hint;
    Text                    UpgradeTipsContent;  // 升级提示
    /// <summary>
    /// Task count from StartVersionPatchTask. CurrentDownloadNum counts finished files; both feed
    /// the overall progress and are reset at each version check.
    /// </summary>
    int                     DownloadTotalNum;
    long                    DownloadTotalSize;
    int                     CurrentDownloadNum;           

    /// <summary>
    /// Base font size for the failure screen on a screen 720 pixels high; OnGUI scales it.
    /// </summary>
    const int guiFontSize = 35;
    Font guiFont;

    /// <summary>
    /// Install page URL received with VersionNeedInstallNewBinary and opened by the install button.
    /// </summary>
    string installUrl = string.Empty;

    void Awake()
    {
        guiStyle.alignment = TextAnchor.MiddleCenter;
        guiStyle.normal.textColor = new Color(255, 255, 255);

        this.scope.ClearEvent();
        this.scope.Listen(GameEvent.GameLaunchFailed, this.OnGameLaunchFailed);
        this.scope.Listen(GameEvent.EnterVersionCheck, this.OnEnterVersionCheck);
        this.scope.Listen(GameEvent.LeaveVersionCheck, this.OnLeaveVersionCheck);
        this.scope.Listen(GameEvent.DownloadFileWriteError, this.OnDownloadFileWriteError);
        this.scope.Listen(GameEvent.DownloadingFileProgress, this.OnDownloadingFileProgress);
        this.scope.Listen(GameEvent.DownloadingFileDone, this.OnDownloadingFileDone);
        this.scope.Listen(GameEvent.StartDownloadingFile, this.OnStartDownloadingFile);
        this.scope.Listen(GameEvent.StartVersionPatchTask, this.OnStartVersionPatchTask);
        this.scope.Listen(GameEvent.ServerVersionFileDownloadFail, this.OnServerVersionFileDownloadFail);
        this.scope.Listen(GameEvent.ServerVersionFileDownloadStart, this.OnServerVersionFileDownloadStart);
        this.scope.Listen(GameEvent.ServerVersionFileInvalid, this.OnServerVersionFileInvalid);
        this.scope.Listen(GameEvent.ServerPatchFileDownloadStart, OnServerPatchFileDownloadStart);
        this.scope.Listen(GameEvent.ServerPatchFileDownloadFail, this.OnServerPatchFileDownloadFail);
        this.scope.Listen(GameEvent.CdnPatchFileInvalid, this.OnCdnPatchFileInvalid);
        this.scope.Listen(GameEvent.VersionNeedInstallNewBinary, this.OnVersionNeedInstallNewBinary);
        this.scope.Listen(GameEvent.QueryUserDownloadPatchFiles, OnQueryUserDownloadPatchFiles);

        // Stays disabled until the panel loads or a launch fails; the enabled flag also gates
        // OnGUI.
        this.enabled = false;
    }

    /// <summary>
    /// Searches only under the loaded panel and returns null when the child is missing.
    /// </summary>
    T GetComponentByName<T>(string name) where T : UnityEngine.Component
    {
        GameObject _obj = GameObjectHelper.FindChildByName(UIObject, name);
        if (_obj) return _obj.GetComponent<T>();
        return null;
    }

    bool IsLoaded()
    {
        return UIObject != null;
    }
    /// <summary>
    /// Returns false and leaves UIObject null if the prefab or the UI root is missing, so every
    /// handler guarded by IsLoaded stays inactive.
    /// </summary>
    bool LoadUI()
    {
        GameObject _go = ResourceMgr.Load(AUTOPATCH_UI_FILEPATH) as GameObject;
        if (_go == null)
        {
            Debug.LogError(String.Format("AutoPatchUI Load Prefab: {0} Fail!", AUTOPATCH_UI_FILEPATH));

            return false;
        }

        GameObject parentNode = GameObject.Find("_ROOT/UI_SYSTEM/_UI_ROOT");
        if (parentNode == null)
        {
            Debug.LogError(String.Format("AutoPatchUI Load UI Root Fail!"));

            return false;
        }

        UIObject = GameObjectHelper.AddChildUGUIPrefab(parentNode, AUTOPATCH_UI_FILEPATH);
        if (UIObject == null)
        {
            Debug.LogError(String.Format("AutoPatchUI AddChild Fail!"));

            return false;
        }
        // The instance takes the prefab's name.
        UIObject.name = _go.name;

        // The progress area and the dialog start hidden. The progress area appears on
        // StartVersionPatchTask, and the dialog only when not on Wi-Fi.
        ProgressMain = GameObjectHelper.FindChildByName(UIObject, "Main");
        if(ProgressMain != null)
            ProgressMain.SetActive(false);

        UpdateQuaryDialog = GameObjectHelper.FindChildByName(UIObject, "UpdateQuaryDialog");
        if (UpdateQuaryDialog != null)
            UpdateQuaryDialog.SetActive(false);

        FileProgressPrecent = GetComponentByName<Text>("FileProgressPrecent");
        FileProgressBar = GetComponentByName<Image>("FileProgressBar");
        FileProgressName = GetComponentByName<Text>("FileProgressName");
       
        Hint = GetComponentByName<Text>("Hint");
        if(null != Hint)
            Hint.gameObject.SetActive(true);   
             
        FileProgressName.text = string.Empty;
        FileProgressBar.fillAmount = 0;
        FileProgressPrecent.text = string.Empty;

        InstallNewBinaryBtn = GameObjectHelper.FindChildByName(UIObject, "OpenInstallURL");
        if(InstallNewBinaryBtn != null)
        {
            InstallNewBinaryBtn.SetActive(false);
            // Listeners are added on each load, each time to a freshly instantiated panel.
            InstallNewBinaryBtn.GetComponent<Button>().onClick.AddListener(() => { OnOpenInstallBinaryWeb();});
        }

        var BtnConfirmUpdate = GameObjectHelper.FindChildByName(UIObject, "ConfirmUpdateBtn");
        if (BtnConfirmUpdate != null)
        {
            BtnConfirmUpdate.GetComponent<Button>().onClick.AddListener(() => { OnStartDownloadPatchFile(); });
        }

        UpgradeTipsContent = GetComponentByName<Text>("ContentText");
        // Reads the pending patch size from AutoPatchServer, so its instance must exist by this
        // point.
        UpdateUpgradeTips();

        this.enabled = true;

        return true;
    }
    void UnloadUI()
    {
        if (UIObject != null)
            Destroy(UIObject);       
        this.enabled = false;
    }        

    // ================================================

    void OnDownloadFileWriteError(object[] args)
    {
        if (!IsLoaded())
            return;

        Hint.text = "写入更新文件失败，请清理空间后重启游戏!";

        // Turns the write error into a launch failure, which brings up the OnGUI repair screen.
        Eventer.Fire(GameEvent.GameLaunchFailed, RuntimeEnvResultCode.SPACE_NOT_ENOUGH);
    }

    void OnCdnPatchFileInvalid(object[] args)
    {
        if (!IsLoaded())
            return;

        string content = string.Format("服务器更新中，稍后游戏将继续启动...\n您的版本[{0}] 即将上线版本[{1}]", GlobeVar.localVersion.ToString(), GlobeVar.serverVersion.ToString());

        Hint.text = content;
    }

    void OnVersionNeedInstallNewBinary(object[] args)
    {
        if (!IsLoaded())
            return;

        string content = string.Format("游戏已经更新，请下载安装新版完整包\n您的版本[{0}] 新版本[{1}]", GlobeVar.binaryVersion.ToString(), GlobeVar.serverVersion.ToString());

        Hint.text = content;

        // The first argument carries the install URL; a non-string leaves it null, and then the
        // button does nothing.
        installUrl = args[0] as string;

        if (InstallNewBinaryBtn != null)
            InstallNewBinaryBtn.SetActive(true);
    }
    void OnServerVersionFileDownloadFail(object[] args)
    {
        if (!IsLoaded())
            return;

        if (SystemUtils.IsNetworkEnable())
            Hint.text = "正在连接服务器..";
        else
            Hint.text = "请打开网络连接";
    }
    void OnServerVersionFileInvalid(object[] args)
    {
        if (!IsLoaded())
            return;

        Hint.text = "服务器维护中，稍后游戏将继续启动...";
    }

    void OnServerPatchFileDownloadStart(object[] args)
    {
        if (!IsLoaded())
            return;

        Hint.text = "请稍等，正在更新..";
    }
    void OnServerPatchFileDownloadFail(object[] args)
    {        
        if (!IsLoaded())
            return;

        Hint.text = "请稍等，正在更新...";
    }

    void OnStartVersionPatchTask(object[] args)
    {
        if (!IsLoaded())
            return;

        // The argument must be a boxed int, or the cast throws.
        DownloadTotalNum = (int)args[0];

        if (ProgressMain != null)
            ProgressMain.SetActive(true);
    }

    /// <summary>
    /// Thresholds are strict, so exactly 1024 stays in bytes. Examples: 1536 gives 1.50 KB, and
    /// 3145728 gives 3.00 MB.
    /// </summary>
    static string FormatSize(float sz)
    {
        if (sz > 1024 * 1024)
        {
            float MB = sz / (1024 * 1024);

            return string.Format("{0:N2} MB", MB);
        }
        else if (sz > 1024)
        {
            float KB = sz / 1024;

            return string.Format("{0:N2} KB", KB);
        }

        return string.Format("{0:N2} B", sz);
    }

    void OnDownloadingFileProgress(object[] args)
    {
        if (!IsLoaded())
            return;

        string strCurrentDownloadFile = (string)args[0];
        // Arguments are the file name and a float fraction from 0 to 1.
        float fprogress = (float)args[1];
        if (strCurrentDownloadFile == CurrentDownloadFile)
        {
            FileProgressBar.fillAmount = fprogress;
            FileProgressPrecent.text = FormatSize(CurrentDownloadFileSize * fprogress) + "/" + FormatSize(CurrentDownloadFileSize);

            // (已完成+当前进度(0.0 ~ 1.0))/总数
            float file_progress = 1.0f / this.DownloadTotalNum;
            // Example: with 4 tasks, 1 done and the current file at 0.5, each file is worth 0.25,
            // task progress is 1.5 × 0.25 = 0.375, and the value sent is 0.4 + 0.5 × 0.375 =
            // 0.5875.
            float task_progress = (this.CurrentDownloadNum + fprogress) * file_progress;

            const float START = 0.4f; //  程序会在这里开始
            const float END = 0.9f;
            const float RANG = END - START;

            float progress = START + (RANG * task_progress);

            // AutoPatch完成度最大 0.9
            Eventer.Fire(GameEvent.GameStartProgressValue, progress);
        }
    }
    void OnDownloadingFileDone(object[] args)
    {
        if (!IsLoaded())
            return;

        // Counting here makes the next file's progress start after the finished ones.
        this.CurrentDownloadNum++;

        this.FileProgressBar.fillAmount = 1.0f;
        FileProgressName.text = String.Format("{0}", System.IO.Path.GetFileName(CurrentDownloadFile));
        // Cleared so that late progress events for this file no longer match.
        CurrentDownloadFile = string.Empty;
        FileProgressPrecent.text = "实装中..";
    }    
    void OnStartDownloadingFile(object[] args)
    {
        if (!IsLoaded())
            return;

        CurrentDownloadFile = (string)args[0];
        // The size arrives as a boxed long and may be zero when the server is about to query it
        // and retry.
        CurrentDownloadFileSize = (long)args[1];
        this.FileProgressBar.fillAmount = 0.0f;
        this.FileProgressName.text = String.Format("{0}", System.IO.Path.GetFileName(CurrentDownloadFile));
        this.FileProgressPrecent.text = "正在获取更新文件信息";        

    }

    void OnServerVersionFileDownloadStart(object[] args)
    {
        if (!IsLoaded())
            return;
       
        if(!SystemUtils.IsNetworkEnable())
            Hint.text = "请打开网络连接";
        else
            Hint.text = "正在连接服务器...";
    }

    void OnEnterVersionCheck(object[] args)
    {
        DownloadTotalNum = 0;
        CurrentDownloadNum = 0;
        // The counters are reset before loading, so a reloaded panel starts from zero.
        LoadUI();
    }
    void OnLeaveVersionCheck(object[] args)
    {
        if (!IsLoaded())
            return;

        UnloadUI();
    }

    /// <summary>
    /// Runs without the IsLoaded check. Off Wi-Fi it refreshes the size prompt, shows the dialog
    /// and hides the hint; on Wi-Fi it confirms at once.
    /// </summary>
    void OnQueryUserDownloadPatchFiles(object[] args)
    {
        if (!SystemUtils.IsWifiEnable())
        {
            if (UpdateQuaryDialog != null)
            {
                UpdateUpgradeTips();
                UpdateQuaryDialog.SetActive(true);
            }

            if (null != Hint)
                Hint.gameObject.SetActive(false);
        }
        else
        {
            // 自动更新
            this.OnStartDownloadPatchFile();
        }
    }

    // ==========================================================
    // onclick

    public void OnStartDownloadPatchFile()
    {
        // AutoPatchServer starts downloading on this event and clears its stored list, so a
        // repeated click starts nothing more there.
        Eventer.Fire(GameEvent.UserConfirmDownloadPatchFile);

        if (null != Hint)
            Hint.gameObject.SetActive(true);

        if (UpdateQuaryDialog != null)
        {
            UpdateQuaryDialog.SetActive(false);
        }
    }

    void OnOpenInstallBinaryWeb()
    {
        if (!string.IsNullOrEmpty(installUrl))
            Application.OpenURL(installUrl);
    }

    // ==========================================================
    // 游戏启动失败

    void OnGameLaunchFailed(object[] args)
    {
        GameManager.Ins.LaunchFailed = true;

        // Codes other than the three below leave guiHintContent as it was, and when it is empty
        // OnGUI draws nothing.
        int errCode = (int)args[0];
        if (errCode == RuntimeEnvResultCode.DATA_BAD)
        {
            guiHintContent = "游戏数据异常，如果修复游戏无效，请重新安装游戏";
        }
        else if(errCode == RuntimeEnvResultCode.SPACE_NOT_ENOUGH)
        {
            guiHintContent = "存储空间不足，请清理设备空间后，尝试点击修复游戏";
        }
        else if(errCode == RuntimeEnvResultCode.ENV_CHECK_FAIL)
        {
            guiHintContent = "运行环境检测失败，如果修复游戏无效，请重新安装游戏";
        }        

        // Enabling the component lets OnGUI run even if the panel was never loaded.
        LoadGuiFont();
        this.enabled = true;
    } 

    GUIStyle guiStyle = new GUIStyle();
    string guiHintContent = string.Empty;

    /// <summary>
    /// Loads the font only once, from a font bundle in streaming assets under the platform folder,
    /// trying each font extension from ResourceMgr in turn. After the first hit the bundle is
    /// unloaded without its objects, so the font stays usable.
    /// </summary>
    void LoadGuiFont()
    {
        if (guiFont != null)
            return;

        string platform_ext = AssetBundles.Utility.GetPlatformForAssetBundles(Application.platform);
        var dataPath = Path.Combine(Application.streamingAssetsPath, platform_ext);
        string fontassetbundlepath = Path.Combine(dataPath, "font.mp4");

        AssetBundle fontAssetBundle = AssetBundle.LoadFromFile(fontassetbundlepath);
        if (fontAssetBundle != null)
        {
            const string Lower = "Font/Content";
            const string AssetBundlePath = "assets/bundleresource/";

            string path = AssetBundlePath + Lower.ToLower();            
            foreach (var ext in ResourceMgr.GetAssetExtSet<Font>())
            {
                string totalpath = path + ext;
                guiFont = fontAssetBundle.LoadAsset<Font>(totalpath);
                    
                if (null != guiFont)
                {
                    fontAssetBundle.Unload(false);
                    break;
                }
            }
        }
    }

    void UpdateUpgradeTips()
    {
        if (UpgradeTipsContent)
        {
            // Recomputed each time the dialog is shown.
            this.DownloadTotalSize = AutoPatchServer.Ins.GetDownLoadFileTaskSize();
            UpgradeTipsContent.text = String.Format("您正在使用移动网络流量\r\n即将下载更新补丁[{0}]\r\n点击确定后开始更新", FormatSize(this.DownloadTotalSize));
        }
    }
    void OnGUI()
    {
        if (string.IsNullOrEmpty(guiHintContent))
            return;

        GUI.skin.font = guiFont;

        // draw
        guiStyle.fontSize = guiFontSize * Screen.height / 720;

        // The font size scales with screen height: 35 at 720, and 52 at 1080 after integer
        // division. The button is ten font sizes wide and two high.
        GUIStyle btnStyle = new GUIStyle("Button");
        btnStyle.fixedWidth = (guiStyle.fontSize * 10);
        btnStyle.fixedHeight = (guiStyle.fontSize * 2);
        btnStyle.fontSize = guiStyle.fontSize;

        // The area begins one font size above the vertical middle of the screen.
        GUILayout.BeginArea(new Rect(0, Screen.height / 2 - guiStyle.fontSize, Screen.width, Screen.height));
        GUILayout.BeginVertical();
        GUILayout.Label(this.guiHintContent, this.guiStyle);

        GUILayout.Space(20);
        GUILayout.BeginHorizontal();
        // The left padding centers the fixed-width button.
        GUILayout.Space((Screen.width - btnStyle.fixedWidth)/2.0f);
        if(GUILayout.Button("尝试修复并重启",btnStyle))
        {
            // Clearing the hint stops further drawing before the reload.
            guiHintContent = string.Empty;
            ReleaseFileProcedure.DeleteAllReleasedFiles();
            Eventer.Fire(GameEvent.GameReload);
        }
        GUILayout.EndHorizontal();

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
}
