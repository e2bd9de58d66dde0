/*
 * Runs the startup version check and patching. It downloads the version file from the CDN URL and
 * compares the server, binary and local versions. From that it finishes, hands off to a new-binary
 * redirect, or downloads the patch list. After the list arrives it waits for a
 * UserConfirmDownloadPatchFile event, then downloads and installs each patch bundle in order and
 * advances the local version after each. Progress and failures go out as GameEvents for the UI,
 * and network failures are retried after RETRY_TIME seconds through Invoke by method name.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Security;
using UnityEngine.Networking;


public class AutoPatchServer : MonoBehaviourX
{        
    /// <summary>
    /// Seconds to wait before requesting the version file or patch list again; also the timeout
    /// passed to the remote file size query.
    /// </summary>
    private const float RETRY_TIME = 5.0f;

    /// <summary>
    /// Bundles installed in the current run; reported with VersionUpdateFinished and reset whenever
    /// a version check or a patch run starts.
    /// </summary>
    private int installedPatchCount = 0;

    // 服务器通知的最新版本[PatchList.xml]
    private string patchListContent = string.Empty;    

    /// <summary>
    /// Patch list URL, read from the version file attribute named by the platform string.
    /// ServerPatchFileDownloadStart reads it again on every retry.
    /// </summary>
    private string patchUpdateFileUrl = string.Empty;

    public delegate void TaskCallback(bool succ, AssetBundle patchBundle);

    private static AutoPatchServer ins = null;

    public static AutoPatchServer Ins
    {
        get
        {
            return ins;
        }
    }

    void Awake()
    {
        // A second instance logs an error but still replaces the static reference.
        if (ins != null)
            Debug.LogError("AutoPatchServer Recreate!!");

        ins = this;

        this.scope.ClearEvent();
        this.scope.Listen(GameEvent.EnterVersionCheck, OnEnterVersionCheck);
        this.scope.Listen(GameEvent.UserConfirmDownloadPatchFile, this.OnUserConfirmDownloadPatchFile);
    }

    void OnDestroy()
    {
        this.DestroyScope();
        // Clears the static reference only if no other instance has taken it over since.
        if (ins == this)
            ins = null;        
    }
    /// <summary>
    /// Start of the whole check. ServerVersionFileDownloadRetry also calls it with null args, which
    /// are ignored.
    /// </summary>
    void OnEnterVersionCheck(object[] args)
    {
        installedPatchCount = 0;
        GameLog.Procedure("AutoPatch: Version Update Start...");
        Eventer.Fire(GameEvent.ServerVersionFileDownloadStart);

        DownloadManager.Ins.Download(GlobeVar.pickCdnUrl, this.OnVersionFileDownload);        
    }
    IEnumerator DownloadSinglePatchBundle(PatchFileTask task, TaskCallback taskCallback)
    {
        // Each candidate URL gets about three tries. The count is decremented before the check, so
        // with two URLs it starts at 6: six passes go ahead, and the seventh reports failure and
        // logs the URL picked on that pass.
        int RETRY_LOOP = 3 * task.URLCount;
        while (true)
        {
            long fileSize = 0;
            // PickUrl may supply a known size; zero means the size has to be fetched from the
            // server.
            string url = task.PickUrl(ref fileSize);

            --RETRY_LOOP;
            if(RETRY_LOOP < 0)
            {
                Debug.LogErrorFormat("补丁包下载失败[{0}]", url);
                Eventer.Fire(GameEvent.DownloadFileWriteError, url);
                taskCallback(false, null);
                yield break;
            }
            
            if (string.IsNullOrEmpty(url) )
            {
                Debug.LogErrorFormat("补丁包地址配置错误,为空,继续重试下一个地址[{0}]", task.GetPickState());
                yield return new WaitForSeconds(0.1f);
                continue;
            }
            else if (fileSize == 0)
            {
                // Suspends this coroutine until the size query ends; the callback writes the
                // captured local.
                yield return StartCoroutine(PatchFileUpdate.GetRemoteFileSize(url, (string _url, long size) =>
                {
                     fileSize = size;
                }, RETRY_TIME));                
            }

            // Fired even when the size is still zero, so the UI resets its file row before the
            // retry.
            Eventer.Fire(GameEvent.StartDownloadingFile, url, fileSize);

            if (fileSize == 0)
            {
                Debug.Log(String.Format("无法获取远程文件信息 [{0}]", url));
                yield return new WaitForSeconds(0.1f);
                continue;
            }                                    

            object[] Params = new object[]{ url };            

            // Starts at 1 so the loop below polls once per frame until the download callback
            // overwrites it. A value outside the codes handled below falls through and uses up
            // another retry.
            int result = 1; // -1失败重试, 0成功, -2写入文件异常,-3文件长度不够
            AssetBundle patchBundle = null;

            DownloadManager.Ins.DownloadAssetBundle(url, (string error, string _url, UnityWebRequest www) =>
            {
                result = PatchFileUpdate.PatchFileDownload(error, _url, www, out patchBundle);                
            });

            while (result == 1)
                yield return null;                             

            if (result == 0)
            {
                Debug.Log(String.Format("补丁包下载成功: {0}", url));
                Eventer.Fire(GameEvent.DownloadingFileDone, Params);
                // Two-second pause between the done event and handing the bundle back.
                yield return new WaitForSeconds(2F);
                taskCallback(true, patchBundle);
                yield break;
            }
            else if (result == -2)
            {
                // A write error ends the task at once, without trying another URL.
                Debug.LogError(String.Format("补丁包写入失败: {0}", url));
                Eventer.Fire(GameEvent.DownloadFileWriteError, Params);      
                taskCallback(false, null);           
                yield break;
            }
            else if(result == -1 || result == -3)
            {
                // For -1 and -3 the loop goes back after one frame to pick another URL, using up
                // one retry.
                Debug.LogError(String.Format("补丁包下载失败: {0}", url));

                yield return new WaitForEndOfFrame();
                Debug.LogError(String.Format("Download Again: {0}", url));
            }
        }
    }

    /// <summary>
    /// Ends the check: LeaveVersionCheck unloads the patch panel and the start progress is set to
    /// full.
    /// </summary>
    void OnVersionUpdateFinish()
    {
        GameLog.Procedure("AutoPatch: Version Update Finish!");        
        Eventer.Fire(GameEvent.LeaveVersionCheck);                      
        Eventer.Fire(GameEvent.VersionUpdateFinished, installedPatchCount);
        Eventer.Fire(GameEvent.GameStartProgressValue, 1.0f);
    }

    /// <summary>
    /// Builds tasks from a patch list against a clone of the local version, so this call does not
    /// move the global version.
    /// </summary>
    public List<PatchFileTask> GetDownLoadFileTaskList(string xmlString)
    {
        SecurityElement root = XmlReadHandle.ReadString(xmlString);        

        var localVersion = GlobeVar.localVersion.Clone();
        List<PatchFileTask> tasks = PatchAssist.GetPatchTasks(localVersion, GlobeVar.serverVersion, root);

        return tasks;
    }

    /// <summary>
    /// Estimated download size of the pending patch list, shown in the mobile-data prompt. It works
    /// on a freshly built task list, so picking URLs here does not touch the tasks used for the
    /// real download. Tasks whose size is not known add zero, and the result is 0 once the confirm
    /// handler has consumed the list.
    /// </summary>
    public long GetDownLoadFileTaskSize()
    {
        if (string.IsNullOrEmpty(patchListContent))
            return 0;

        var tasks = GetDownLoadFileTaskList(patchListContent);

        long totalSize = 0;

        foreach(var task in tasks)
        {
            long size = 0;
            task.PickUrl(ref size);

            totalSize += size;
        }

        return totalSize;
    }

    IEnumerator StartDownloadPatchFiles(string xmlString)
    {
        this.installedPatchCount = 0;
        var root = XmlReadHandle.ReadString(xmlString);        

        // 下载补丁任务: 注意改变一份clone的值，不会修改 GlobeVar.localVersion        
        var localVersion = GlobeVar.localVersion.Clone();
        List<PatchFileTask> tasks = PatchAssist.GetPatchTasks(localVersion, GlobeVar.serverVersion, root);

        int size = tasks.Count;
        // With no applicable tasks the UI reports that the server is updating, and the check stops
        // without a finish event.
        if (size == 0)
        {
            Eventer.Fire(GameEvent.CdnPatchFileInvalid);
            yield break;
        }

        // The release flag is set before any package is unloaded or bundle installed, and it is
        // cleared only after every task succeeds, so an aborted run leaves it set.
        PatchFileUpdate.MarkReleaseFileFlag();        

        // unload all asset bundle
        VFSManager.Ins.UnloadAllPackage();

        Eventer.Fire(GameEvent.StartVersionPatchTask, size);

        // Tasks run one at a time in list order, and each waits for its own download coroutine.
        for (int i = 0; i < tasks.Count; ++i)
        {
            PatchFileTask task = tasks[i];

            bool downloadSucc = false;
            AssetBundle bundleForPatch = null;
            // The callback fills these locals before the nested coroutine ends.
            yield return StartCoroutine(DownloadSinglePatchBundle(task, (bool succ, AssetBundle patchBundle) => { 
                downloadSucc = succ;
                bundleForPatch = patchBundle;
            }));

            // 数据下载/应用失败, 本地版本号不会变更
            if (!downloadSucc || bundleForPatch == null)
                yield break;

            // Once installing is done, the bundle is unloaded together with its loaded objects on
            // both outcomes.
            bool install_succ = PatchFileUpdate.InstallSinglePatchBundle(task, bundleForPatch);
            if(install_succ)
            {
                this.installedPatchCount++;
                bundleForPatch.Unload(true);
            }
            else
            {
                // 写文件失败
                Eventer.Fire(GameEvent.DownloadFileWriteError, task.destVersion.ToString());
                bundleForPatch.Unload(true);
                yield break;
            }

            // 本次操作完成, 标记本次完成的版本号

            GlobeVar.localVersion.SetValue(task.destVersion);
        }       

        // 记录下载流程完成
        VFSRuntimeMap.WriteLocalVersionData(GlobeVar.localVersion);
        // 清除释放文件的标记，文件释放过程会自动完成
        PatchFileUpdate.ClearReleaseFileFlag();

        // Reached only when every task installed. The in-memory local version advances per task,
        // but it is written to local data only after the loop, just before this call.
        OnVersionUpdateFinish();
    }
    /// <summary>
    /// Invoked by name from OnVersionFileDownload after a failed download; it restarts the whole
    /// check.
    /// </summary>
    void ServerVersionFileDownloadRetry()
    {
        GameLog.Procedure("AutoPatch: ServerVersionFileDownloadRetry!");
        OnEnterVersionCheck(null);
    }
    void ServerPatchFileDownloadStart()
    {
        Eventer.Fire(GameEvent.ServerPatchFileDownloadStart);
        // Invoked again by name from OnPatchListDownload when a download fails.
        DownloadManager.Ins.Download(patchUpdateFileUrl, this.OnPatchListDownload, false);
    }

    void OnPatchListDownload(string error, string url, UnityWebRequest www)
    {
        // Any error or empty body retries after RETRY_TIME, with no limit on attempts.
        if (error != null || www.downloadHandler.data == null)
        {
            Debug.LogError(String.Format("Patch List[{0}] Download Failed! Error [{1}]", url, error));
            Eventer.Fire(GameEvent.ServerPatchFileDownloadFail);
            Invoke("ServerPatchFileDownloadStart", RETRY_TIME);
        }
        else
        {
            // Held until the user confirms. The UI confirms by itself on Wi-Fi and asks first
            // otherwise.
            patchListContent = www.downloadHandler.data.TrimBom2Utf8();            
            Eventer.Fire(GameEvent.QueryUserDownloadPatchFiles);
        }
    }    

    void OnUserConfirmDownloadPatchFile(object[] args)
    {
        if( string.IsNullOrEmpty(patchListContent))
        {
            Debug.LogError("patchListContent = empty!");
            return;
        }

        string content = patchListContent;

        // Cleared before starting, so a repeated confirm event finds the content empty and does
        // not start a second run.
        patchListContent = string.Empty;
        
        StartCoroutine(StartDownloadPatchFiles(content));
    }

    void OnVersionFileDownload(string error, string url, UnityWebRequest www)
    {
        if (error != null || www.downloadHandler.data == null)
        {
            Debug.LogError(String.Format("[version.xml] [{0}] Download Error [{1}]", url, error));
            Eventer.Fire(GameEvent.ServerVersionFileDownloadFail);
            // Network failures retry without limit, while invalid content below stops the check
            // with no retry.
            Invoke("ServerVersionFileDownloadRetry", RETRY_TIME);
            return;
        }

        string content = www.downloadHandler.data.TrimBom2Utf8();
        SecurityElement root = XmlReadHandle.ReadString(content);
        if (root == null)
        {
            Debug.LogError(String.Format("[version.xml] [{0}] BAD XML! text:\n[{1}]", url, content));
            Eventer.Fire(GameEvent.ServerVersionFileInvalid);
            return;
        }

        string currentVer = XmlReadHandle.GetAttribute(root, "current");
        // The current attribute becomes the server version, and a value that fails to load stops
        // the check.
        if (!GlobeVar.serverVersion.Load(currentVer))
        {
            Debug.LogError(String.Format("[version.xml] [{0}] BAD current (version attr) current value[{1}]!", url, currentVer));
            Eventer.Fire(GameEvent.ServerVersionFileInvalid);
            return;
        }

        string serverListUrl = XmlReadHandle.GetAttribute(root, "serverListUrl");
        if (!string.IsNullOrEmpty(serverListUrl))
            GlobeVar.serverListUrl = serverListUrl;

        string serverPort = XmlReadHandle.GetAttribute(root, "serverPort");
        if (!string.IsNullOrEmpty(serverPort))
            GlobeVar.serverPort = serverPort;

        string noticeServerUrl = XmlReadHandle.GetAttribute(root, "noticeServerUrl");
        // Logged but still assigned, so an empty value replaces the earlier URL, unlike the two
        // optional overrides above.
        if (string.IsNullOrEmpty(noticeServerUrl))
            Debug.LogError(String.Format("[version.xml] [{0}] noticeServerUrl Emtpy!", url));
        GlobeVar.noticeServerUrl = noticeServerUrl;

        // A binary newer than the server version goes through the QA redirect and skips patching.
        if (GlobeVar.binaryVersion.Great(GlobeVar.serverVersion))
        {
            QaRedirectCode qaCode = QaRedirect.SetQaDispatch(root);
            if (qaCode == QaRedirectCode.OK)
            {
                OnVersionUpdateFinish();
            }
            else
            {
                Debug.LogError(String.Format("[version.xml] [{0}] Qa Invalid! bin={1}", url, GlobeVar.binaryVersion.ToString()));
                Eventer.Fire(GameEvent.ServerVersionFileInvalid);
            }
            return;
        }

        // Clones keep the globals intact while both versions are normalized to binary form. If
        // they still differ, this binary cannot be patched to the server version and the install
        // redirect takes over.
        var fmt_serverVersion = GlobeVar.serverVersion.Clone();
        fmt_serverVersion.NormalizeToBinaryVersion();

        var fmt_binaryVersion = GlobeVar.binaryVersion.Clone();
        fmt_binaryVersion.NormalizeToBinaryVersion();

        if (!fmt_serverVersion.Equals(fmt_binaryVersion))
        {
            InstallBinRedirect.SetEnv(root);
            return;
        }

        if (GlobeVar.serverVersion.Equals(GlobeVar.localVersion))
        {
            OnVersionUpdateFinish();
            return;
        }

        if (GlobeVar.serverVersion.Great(GlobeVar.localVersion))
        {
            // The patch list URL is the version file attribute named for this platform.
            patchUpdateFileUrl = XmlReadHandle.GetAttribute(root, InstallBinRedirect.GetPlatformString());
            ServerPatchFileDownloadStart();
        }
        else
        {
            // A local version ahead of the server's is logged and treated as finished.
            GameLog.Procedure(string.Format("AutoPatch Error: local={0}, server={1}. #1", GlobeVar.localVersion, GlobeVar.serverVersion));

            OnVersionUpdateFinish();
        }
    }
}
