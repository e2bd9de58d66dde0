/*
 * Records warning, error, assert and exception messages from Unity's log callback into a shared
 * static buffer, grouped under a timestamped frame line, and Update on the main thread appends
 * that buffer to a log file in the document directory. Update first writes a header with the
 * version and device fields when it opens the file. When the "GameShutdown" or
 * "BinaryPackageParamInitized" event fires, the writer is closed and the start of the file is read
 * up to a size cap. The file is then deleted and its text is posted to the report URL by a
 * coroutine. The file layout is version segment, separator, device segment, separator, log lines,
 * and parseLogStr splits it back in that order.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using UnityEngine;
using LuaFramework;

/// <summary>
/// This class is used to report bug message when critical error occured.
/// This class should be singleton obj.and hold in .lua
/// </summary>
public class BugReport : MonoBehaviourX
{
    /// <summary>
    /// Fields of one report as parseLogStr splits them from the log file: version segment, device
    /// segment, then the remaining log text.
    /// </summary>
    protected struct ReportData
    {
        public string log;
        public string version;
        public string deviceinfo;
    }
    /// <summary>
    /// Joined to DirDefine.DOCUMENT_DIR in Start to form outFilename; the same file is appended
    /// during a session and read back by uploadLastSessionLog.
    /// </summary>
    const string logName = "_card_log.log";

    private static string outFilename = string.Empty;
    /// <summary>
    /// Pending log lines filled by the log callback, which may run off the main thread, and drained
    /// by Update; appends, drains and clears all go through lockObj.
    /// </summary>
    private static StringBuilder cache = new StringBuilder();
    /// <summary>
    /// Null until Update opens the file on a frame with pending lines; uploadLastSessionLog closes
    /// it and sets it back to null, so the next pending line reopens the file with a fresh header.
    /// </summary>
    private static StreamWriter writer = null;
    /// <summary>
    /// A message is dropped if any of these appears anywhere in its text; the stack trace is not
    /// searched.
    /// </summary>
    private static string[] filters = {
                                          "transition will be ignored"
                                         ,"will not work correctly"
                                         ,"Entity Effect"
                                         ,"Animator.GotoState:"
                                         ,"Invalid Layer Index:"
                                         ,"Failed to create agent"
                                         ,"Lighting data asset"
                                         ,"Animator has not"
                                         ,"has more materials"
                                         ,"Lua_Warning"
                                         ,"Invalid Layer Index"
                                         ,"添加的NGUI对象"
    };
    private static volatile object lockObj = new object();
    /// <summary>
    /// Last frame for which a header line was written; starting at -1 makes the first recorded
    /// message always get one.
    /// </summary>
    private static long frameCount = -1;

    /// <summary>
    /// Separates the version segment, the device segment and the log body in the file; parseLogStr
    /// splits on it.
    /// </summary>
    public const string SegmentSeparator = "`";

    public BugReport() { }

    /// <summary>
    /// Closes the writer so the file can be read, posts the start of the file up to a size cap,
    /// deletes the file, then empties the cache. A read or delete failure is swallowed and leaves
    /// log empty, so nothing is sent.
    /// </summary>
    private void uploadLastSessionLog()
    {
        if (null != BugReport.writer)
        {
            try
            {
                BugReport.writer.Close();
                BugReport.writer.Dispose();
                BugReport.writer = null;
            }
            catch (Exception exc)
            {
                Debug.LogError(exc.ToString());
            }
        }

        //延迟发送
        if (File.Exists(BugReport.outFilename))
        {
            // Byte cap on what is read; with Wi-Fi it is four times GlobeVar.bugMaxLen, e.g. 2000
            // becomes 8000, so a 5000-byte file is read whole while a 10000-byte one is cut to its
            // first 8000 bytes.
            int maxPostSize = GlobeVar.bugMaxLen;
            if (SystemUtils.IsWifiEnable())
            {
                maxPostSize = maxPostSize * 4;
            }
            string log = string.Empty;
            try
            {
                using FileStream logFile = File.OpenRead(BugReport.outFilename);

                // Bytes past the cap are not read, and the file is deleted afterwards regardless.
                int sz = Math.Min((int)logFile.Length, maxPostSize);

                byte[] buff = new byte[sz];
                logFile.Read(buff, 0, sz);
                logFile.Close();
                logFile.Dispose();
                log = BaseHelper.TrimBom2Utf8(buff);

                // delete file
                File.Delete(BugReport.outFilename);
            }
            catch (Exception)
            {
            }

            if (!string.IsNullOrEmpty(log))
            {
                StartCoroutine(this.UploadLogContent(log, GlobeVar.BugReportUrl));
            }
        }

        // Lines cached but not yet written by Update are dropped here, so they go neither into the
        // upload nor into the next file.
        lock (lockObj)
        {
            BugReport.cache.Length = 0;
        }
        BugReport.writer = null;
    }

    /// <summary>
    /// Sets outFilename, which Update and uploadLastSessionLog both need. The listeners store
    /// connection and player identity in PlayerPrefs so that UploadLogContent can attach them to
    /// the next report.
    /// </summary>
    public void Start()
    {
        BugReport.outFilename = Path.Combine(DirDefine.DOCUMENT_DIR, BugReport.logName);

        this.scope.Listen("BUGREPORT_CONNECT", (args) =>
        {
            string addr = (string)args[0];
            PlayerPrefs.SetString("BUGREPORT_CONNECT_ADDR", addr);
        });

        this.scope.Listen("BUGREPORT_LOGIN", (args) =>
        {
            string loginId = (string)args[0];
            PlayerPrefs.SetString("BUGREPORT_LOGIN_ID", loginId);
        });

        this.scope.Listen("BUGREPORT_ENTER_SCENE", (args) =>
        {
            string userID = (string)args[0];
            string userName = (string)args[1];
            PlayerPrefs.SetString("BUGREPORT_ENTER_ID", userID);
            PlayerPrefs.SetString("BUGREPORT_ENTER_NAME", userName);
        });

        this.scope.Listen("GameShutdown", (args) =>
        {
            this.uploadLastSessionLog();
        });

        //等待配置文件加载完再发送上次的日志
        this.scope.Listen("BinaryPackageParamInitized", (arg) =>
        {
            this.uploadLastSessionLog();
        });
        // The threaded variant means the handler may run on any thread, which is why cache access
        // is locked.
        Application.logMessageReceivedThreaded += this.Application_logMessageReceivedThreaded;
    }

    /// <summary>
    /// Keeps warnings, errors, asserts and exceptions that match no filter. Example: two warnings
    /// in frame 120 give one "[MM/dd HH:mm:ss] Frame 120" line followed by two lines, each starting
    /// with a tab and (W); the stack trace is not stored.
    /// </summary>
    private void Application_logMessageReceivedThreaded(string logString, string stackTrace, LogType type)
    {
        if (LogType.Log == type)
        {
            // Plain log messages are not recorded.
            return;
        }

        for (int i = 0; i < filters.Length; ++i)
        {
            if (logString.IndexOf(BugReport.filters[i]) >= 0)
                return;
        }

        string logFlag = string.Empty;
        switch (type)
        {
            case LogType.Error:
                logFlag = "\t(E)";
                break;
            case LogType.Warning:
                logFlag = "\t(W)";
                break;
            case LogType.Assert:
                logFlag = "\t(A)";
                break;
            case LogType.Exception:
                logFlag = "\t(X)";
                break;
            default:
                logFlag = "\t(?)";
                break;
        }
        lock (lockObj)
        {
            long currFrame = Time.frameCount;
            if (currFrame > frameCount)
            {
                BugReport.cache.Append(DateTime.Now.ToString("[MM/dd HH:mm:ss]"));
                BugReport.cache.AppendLine(" Frame " + currFrame);
                frameCount = currFrame;
            }

            BugReport.cache.Append(logFlag);
            BugReport.cache.AppendLine(logString);
        }
    }

    /// <summary>
    /// Splits on the separator with empty entries removed, so an empty segment shifts later ones
    /// forward. Example: "V`D`a`b" gives version V, device D and log "ab"; separators inside the
    /// body are not kept.
    /// </summary>
    protected ReportData parseLogStr(string str)
    {
        ReportData result;
        result = new ReportData();

        string[] words = str.Split(new string[] { BugReport.SegmentSeparator }, StringSplitOptions.RemoveEmptyEntries);

        result.version = words.Length > 0 ? words[0] : string.Empty;
        result.deviceinfo = words.Length > 1 ? words[1] : string.Empty;
        StringBuilder log = new StringBuilder(str.Length);
        for (int i = 2; i < words.Length; ++i)
        {
            log.Append(words[i]);
        }
        result.log = log.ToString();
        return result;
    }

    /// <summary>
    /// Sends one report per call. It escapes the three fields and maps the platform to a query
    /// code: 1 Android, 2 iPhone player, 3 Windows player, 4 Windows or macOS editor, 0 otherwise.
    /// It then adds the identity values saved in PlayerPrefs and posts the form.
    /// </summary>
    private IEnumerator UploadLogContent(string str, string crashReportUrl)
    {
        var post = this.parseLogStr(str);

        post.version = WWW.EscapeURL(post.version);
        post.deviceinfo = WWW.EscapeURL(post.deviceinfo);
        post.log = WWW.EscapeURL(post.log);

        int platform = 0;
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 1;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platform = 2;
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            platform = 3;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            platform = 4;
        }

        var url = String.Format("{0}?platform={1}", crashReportUrl, platform.ToString());

        Debug.LogFormat("[BUG REP] url[{0}]", url);

        var form = new WWWForm();
        form.AddField("version", post.version);
        form.AddField("deviceinfo", post.deviceinfo);
        form.AddField("content", post.log);

        form.AddField("svr", PlayerPrefs.GetString("BUGREPORT_CONNECT_ADDR", string.Empty));
        form.AddField("login_id", PlayerPrefs.GetString("BUGREPORT_LOGIN_ID", string.Empty));
        form.AddField("actor_id", PlayerPrefs.GetString("BUGREPORT_ENTER_ID", string.Empty));
        form.AddField("actor_name", PlayerPrefs.GetString("BUGREPORT_ENTER_NAME", string.Empty));

        // The identity keys are removed once read, so a later report carries only values stored
        // again by the Start listeners.
        PlayerPrefs.DeleteKey("BUGREPORT_CONNECT_ADDR");
        PlayerPrefs.DeleteKey("BUGREPORT_LOGIN_ID");
        PlayerPrefs.DeleteKey("BUGREPORT_ENTER_ID");
        PlayerPrefs.DeleteKey("BUGREPORT_ENTER_NAME");

        var www = new WWW(url, form);
        // Waits for the post to finish before disposing the request.
        yield return www;
        www.Dispose();
    }

    /// <summary>
    /// Runs on the main thread and moves cached lines to the file. When writer is null it first
    /// writes a header: Time[..]Bin[..]Local[..], the separator, semicolon-terminated device
    /// fields, then the separator again. server_id and user_id are included only when set. This is
    /// the layout parseLogStr expects.
    /// </summary>
    private void Update()
    {
        if (cache.Length == 0)
        {
            return;
        }

        if (null == writer)
        {
            StringBuilder startup = new StringBuilder();
            string timeStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            VersionData _local = VFSRuntimeMap.ReadLocalVersionData();
            string versionStr = string.Format("Time[{0}]Bin[{1}]Local[{2}]{3}", timeStr, GlobeVar.binaryVersion.ToString(), _local.ToString(), BugReport.SegmentSeparator);
            startup.Append(versionStr);
            startup.Append("dev=" + SystemInfo.deviceModel + ";");
            startup.Append("uid=" + SystemInfo.deviceUniqueIdentifier + ";");
            startup.Append("os=" + SystemInfo.operatingSystem + ";");
            startup.Append("mem=" + SystemInfo.systemMemorySize + ";");
            string svc = GlobeVar.GetParam("server_id");
            if (!string.IsNullOrEmpty(svc))
            {
                startup.Append("server_id=" + svc + ";");
            }
            string uid = GlobeVar.GetParam("user_id");
            if (!string.IsNullOrEmpty(uid))
            {
                startup.Append("user_id=" + uid + ";");
            }
            startup.Append(BugReport.SegmentSeparator);

            try
            {
                writer = new StreamWriter(outFilename, true, System.Text.Encoding.UTF8);
                writer.Write(startup.ToString());
                writer.Flush();
            }
            catch (Exception)
            {
                // If the file can't be opened, the cache is left intact and the open is retried on
                // the next frame that has pending lines.
                writer = null;
                return;
            }
        }

        // The lock makes the write and the clear one step, so a line logged on another thread
        // can't be appended between them and then lost.
        lock (lockObj)
        {
            writer.Write(cache.ToString());
            writer.Flush();
            cache.Length = 0;
        }
    }
}
